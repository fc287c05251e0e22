using System;

namespace uFdiDtm.DeviceUI.Model
{
    /// <summary>
    /// Holds the edit context that the device UI currently works on.
    /// </summary>
    public class EditContextManager
    {
        private EditContext _ActiveEditContext;

        /// <summary>
        /// Raised with the old and the new context when ActiveEditContext changes.
        /// </summary>
        public event Action<EditContext, EditContext> ActiveEditContextChanged;

        public EditContext ActiveEditContext
        {
            get { return _ActiveEditContext; }
            set
            {
                EditContext oldContext = _ActiveEditContext;
                if (oldContext == value)
                {
                    return;
                }
                _ActiveEditContext = value;
                Action<EditContext, EditContext> handler = ActiveEditContextChanged;
                if (handler != null)
                {
                    handler(oldContext, value);
                }
            }
        }
    }
}
