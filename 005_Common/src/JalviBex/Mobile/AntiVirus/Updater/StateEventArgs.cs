/*
 * Carries one FormEvent, such as Cancelled, Failed, Succeeded or Resumed, which EventDispatcher
 * passes to the view's HandleFormEvent.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;

    public class StateEventArgs : EventArgs
    {
        private FormEvent state;

        protected StateEventArgs()
        {
        }

        public StateEventArgs(FormEvent state)
        {
            this.state = state;
        }

        public FormEvent State
        {
            get
            {
                return this.state;
            }
        }
    }
}
