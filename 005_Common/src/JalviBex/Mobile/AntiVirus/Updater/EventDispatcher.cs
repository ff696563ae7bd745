/*
 * Wraps each updater notification in an event-argument object and posts it through a callback
 * window. The window's handler, OnEvent, routes each argument to the matching IUpdateView method.
 * Each Raise method builds one argument type and calls Post. The two question methods then read
 * back the answer fields that OnEvent writes onto that same argument object. The dispatcher owns
 * the callback window and releases it in Dispose, and nothing may be posted after that.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using Common;
    using System;

    internal class EventDispatcher : IDisposable
    {
        private IUpdateView view;
        private bool disposed;
        /// <summary>
        /// Created together with the dispatcher and disposed in Release. Post dereferences it, so
        /// Post must not run once Release has set it to null.
        /// </summary>
        private CallbackWindow callbackWindow = new CallbackWindow();

        private EventDispatcher()
        {
        }

        public EventDispatcher(IUpdateView view)
        {
            this.view = view;
        }

        public void Dispose()
        {
            this.Release(true);
            GC.SuppressFinalize(this);
        }

        public void RaiseAction(ActionKind action)
        {
            this.Post(new ActionEventArgs(action, false));
        }

        public void RaiseActionWithFlag(ActionKind action, bool closing)
        {
            this.Post(new ActionEventArgs(action, closing));
        }

        public void RaiseMessage(string message)
        {
            this.Post(new MessageEventArgs(message));
        }

        public void RaiseStep(FormState step)
        {
            this.Post(new StepEventArgs(step));
        }

        /// <summary>
        /// Its signature matches the StatusChanged delegate, so UpdateController can register it
        /// directly on its WebTransfer. The progress object is posted without change.
        /// </summary>
        public void RaiseReport(object sender, TransferProgressEventArgs progress)
        {
            this.Post(progress);
        }

        /// <summary>
        /// Returns the Remember flag as it stands after Post. OnEvent sets that flag to the view's
        /// ConfirmAction result, so callers treat the return value as the yes/no answer. The
        /// remember option is turned off here and the caption is empty.
        /// </summary>
        public bool RaiseQuestion(string message, string title, bool defaultValue)
        {
            QuestionEventArgs question = new QuestionEventArgs(message, title, defaultValue, false, string.Empty);
            this.Post(question);
            return question.Remember;
        }

        /// <summary>
        /// Like RaiseQuestion, but lets the view offer a remember option with the given caption.
        /// The option's state comes back through option, which is read from Answer. The
        /// confirmation result is the return value, read from Remember.
        /// </summary>
        public bool RaiseQuestionWithOption(string message, string title, bool defaultValue, bool allowRemember, string caption, out bool option)
        {
            QuestionEventArgs question = new QuestionEventArgs(message, title, defaultValue, allowRemember, caption);
            this.Post(question);
            option = question.Answer;
            return question.Remember;
        }

        public void RaiseState(FormEvent state)
        {
            this.Post(new StateEventArgs(state));
        }

        /// <summary>
        /// Only the disposing path releases the window. The disposed flag turns any later call into
        /// a no-op.
        /// </summary>
        protected virtual void Release(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing && (this.callbackWindow != null))
                {
                    this.callbackWindow.Dispose();
                    this.callbackWindow = null;
                }
                this.disposed = true;
            }
        }

        private void Post(EventArgs args)
        {
            this.callbackWindow.BeginPostEvent(new EventHandler(this.OnEvent), null, args);
        }

        /// <summary>
        /// Dispatches by runtime type. The action and state branches do not return early, but they
        /// match no later branch while the argument classes stay distinct. The step, message and
        /// progress branches return after their single view call.
        /// </summary>
        private void OnEvent(object sender, EventArgs args)
        {
            if (args is ActionEventArgs)
            {
                ActionEventArgs action = (ActionEventArgs)args;
                if (action.Closing)
                {
                    this.view.ClosePrompt(action.Action);
                }
                else
                {
                    this.view.ShowPrompt(action.Action);
                }
            }
            if (args is StateEventArgs)
            {
                StateEventArgs state = (StateEventArgs)args;
                this.view.HandleFormEvent(state.State);
            }
            if (args is StepEventArgs)
            {
                StepEventArgs step = (StepEventArgs)args;
                this.view.SetState(step.Step);
                return;
            }
            if (args is MessageEventArgs)
            {
                MessageEventArgs message = (MessageEventArgs)args;
                this.view.SetStatusText(message.Message);
                return;
            }
            if (args is TransferProgressEventArgs)
            {
                TransferProgressEventArgs progress = (TransferProgressEventArgs)args;
                this.view.SetProgressValue(progress.Progress());
                return;
            }
            if (args is QuestionEventArgs)
            {
                QuestionEventArgs question = (QuestionEventArgs)args;
                bool option;
                // On both paths, ConfirmAction's return value is stored in Remember and its out
                // value in Answer, so the poster reads both from the object it posted.
                if (this.view.ConfirmAction(question.Message, question.Title, question.DefaultValue, question.AllowRemember, question.Caption, out option))
                {
                    question.SetRemember(true);
                    question.SetAnswer(option);
                    return;
                }
                question.SetRemember(false);
                question.SetAnswer(option);
            }
        }
    }
}
