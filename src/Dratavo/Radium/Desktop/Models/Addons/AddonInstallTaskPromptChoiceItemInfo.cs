/*
 * Copies one script-side prompt choice into a flat desktop model with its order, title,
 * description and default flag. Each value is read once in the constructor, so later reassignments
 * on the PromptChoiceItem do not reach this object. All four properties can still be set directly
 * afterwards.
 */
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.InstallManagement.Cmod2.Scripting;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class AddonInstallTaskPromptChoiceItemInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Sort position copied from PromptChoiceItem.Order. Nothing here checks that it is unique
        /// or in range across a prompt's items.
        /// </summary>
        private int _order;

        private string _title;

        private string _description;

        private bool _isDefault;

        public int Order
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _order;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _order = value;
            }
        }

        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _title;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _title = value;
            }
        }

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _description = value;
            }
        }

        public bool IsDefault
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isDefault;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _isDefault = value;
            }
        }

        /// <summary>
        /// A null item throws NullReferenceException on the first property read, before any field
        /// is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public AddonInstallTaskPromptChoiceItemInfo(PromptChoiceItem item)
        {
            Order = item.Order;
            // The script item's Text becomes Title, so the two models name this value differently.
            Title = item.Text;
            Description = item.Description;
            IsDefault = item.IsDefault;
        }
    }
}
