namespace FenlaLia.Contract.Project
{
    public enum ModSourceType
    {
        /// <summary>
        /// LandeZo is 0 and is the value of an unset field.
        /// </summary>
        LandeZo,
        Local
    }
}
