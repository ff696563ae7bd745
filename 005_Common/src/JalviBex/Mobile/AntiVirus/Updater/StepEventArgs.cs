/*
 * Carries the updater's current FormState, for example Checking or InstallingSoftware.
 * EventDispatcher passes it to the view's SetState.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;

    public class StepEventArgs : EventArgs
    {
        private FormState step;

        protected StepEventArgs()
        {
        }

        public StepEventArgs(FormState step)
        {
            this.step = step;
        }

        public FormState Step
        {
            get
            {
                return this.step;
            }
            set
            {
                this.step = value;
            }
        }
    }
}
