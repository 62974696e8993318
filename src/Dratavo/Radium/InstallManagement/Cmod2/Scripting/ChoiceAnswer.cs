/*
 * Pairs a question's text with the answer object given for it.
 */
namespace Dratavo.Radium.InstallManagement.Cmod2.Scripting
{
    #region Using Declarations
    #endregion

    public class ChoiceAnswer
    {
        public string QuestionText { get; set; }
        public object Answer { get; set; }
    }
}
