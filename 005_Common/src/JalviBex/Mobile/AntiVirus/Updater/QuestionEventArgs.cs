/*
 * Carries a yes/no question to the view and brings its result back on the same object. The
 * message, title, default value, remember option and caption are fixed at construction. Answer and
 * Remember start false and are set by EventDispatcher.OnEvent through SetAnswer and SetRemember.
 * Callers read them only after posting.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;

    public class QuestionEventArgs : EventArgs
    {
        private string message = "";
        private string title = "";
        private bool defaultValue;
        private bool allowRemember;
        private string caption = "";
        private bool answer;
        /// <summary>
        /// Set from ConfirmAction's return value, so for RaiseQuestion callers this is the
        /// confirmation result itself, not only a remember choice.
        /// </summary>
        private bool remember;

        protected QuestionEventArgs()
        {
        }

        public QuestionEventArgs(string message, string title, bool defaultValue, bool allowRemember, string caption)
        {
            this.message = message;
            this.title = title;
            this.defaultValue = defaultValue;
            this.allowRemember = allowRemember;
            this.caption = caption;
        }

        public string Message
        {
            get
            {
                return this.message;
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }
        }

        public bool DefaultValue
        {
            get
            {
                return this.defaultValue;
            }
        }

        public bool AllowRemember
        {
            get
            {
                return this.allowRemember;
            }
        }

        public string Caption
        {
            get
            {
                return this.caption;
            }
        }

        /// <summary>
        /// Called by EventDispatcher.OnEvent. Until it is called, Remember reads false.
        /// </summary>
        public void SetRemember(bool value)
        {
            this.remember = value;
        }

        public bool Remember
        {
            get
            {
                return this.remember;
            }
        }

        /// <summary>
        /// Receives ConfirmAction's out value, the state of the remember option when AllowRemember
        /// is set.
        /// </summary>
        public void SetAnswer(bool value)
        {
            this.answer = value;
        }

        public bool Answer
        {
            get
            {
                return this.answer;
            }
        }
    }
}
