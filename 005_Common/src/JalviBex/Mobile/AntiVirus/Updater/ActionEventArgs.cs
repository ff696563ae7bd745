/*
 * Carries a prompt kind and whether that prompt should be closed rather than shown.
 * EventDispatcher reads both values to choose between ClosePrompt and ShowPrompt.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;

    public class ActionEventArgs : EventArgs
    {
        private ActionKind action;
        private bool closing;

        protected ActionEventArgs()
        {
        }

        public ActionEventArgs(ActionKind action, bool closing)
        {
            this.action = action;
            this.closing = closing;
        }

        public ActionKind Action
        {
            get
            {
                return this.action;
            }
        }

        /// <summary>
        /// True asks the view to close the prompt for Action; false asks it to show that prompt.
        /// </summary>
        public bool Closing
        {
            get
            {
                return this.closing;
            }
        }
    }
}
