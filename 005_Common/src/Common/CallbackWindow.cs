/*
 * Runs event handlers on the thread that owns a hidden message window. A caller packs the handler,
 * sender and arguments into a CallbackState and holds it behind a GCHandle. The handle's integer
 * value travels as the LParam of a private window message. WndProc turns the value back into the
 * state and frees the handle, then calls the handler and, if a CallbackAsyncResult was attached,
 * marks it done and sets its event.
 */
namespace Common {
	using System;
	using System.Resources;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using Microsoft.WindowsCE.Forms;
	using System.Threading;

	public class CallbackWindow : MessageWindow {
		/// <summary>
		/// WM_USER (0x0400) plus one, so 0x0401, a number in the range left to applications for
		/// private messages.
		/// </summary>
		public const int WmAsyncInvoke = 0x0400 + 1;
        
		protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg) {
			base.WndProc(ref msg);

			if (msg.Msg == WmAsyncInvoke) {
				// FromHandle also frees the GCHandle, so each handle value may be read here only
				// once.
				CallbackState invoke = CallbackState.FromHandle(msg.LParam);

				invoke.Handler(invoke.Sender, invoke.Args);

				// signal the AsyncWaitHandle so that waiting threads will wake up
				if (invoke.Completion != null) {
					invoke.Completion.Complete();
				}
			}
		}

		public void SendEvent(EventHandler method) {
			SendEvent(method, null, EventArgs.Empty);
		}
		
		public void SendEvent(EventHandler method, object sender, EventArgs e) {
			IntPtr ptr = CallbackState.CreateHandle(method, sender, e, null);

			// PostMessage queues the message and returns at once, so the handler runs later on the
			// window's thread and no completion object is attached.
			global::DeviceState.NativeMethods.PostMessage(base.Hwnd, WmAsyncInvoke, 0, (uint)(int)ptr);
		}
	
		public IAsyncResult BeginPostEvent(EventHandler method) {
			return BeginPostEvent(method, null, EventArgs.Empty);
		}

		/// <summary>
		/// SendMessage blocks until WndProc has run the handler, so the returned result is already
		/// complete when this method returns.
		/// </summary>
		public IAsyncResult BeginPostEvent(EventHandler method, object sender, EventArgs e) {	
			// create a waithandle
			CallbackAsyncResult handle = new CallbackAsyncResult(null);

			// create the invoke struct
			IntPtr ptr = CallbackState.CreateHandle(method, sender, e, handle);

			// send the message
			global::DeviceState.NativeMethods.SendMessage(base.Hwnd, WmAsyncInvoke, 0, (uint)(int)ptr);

			// return the wait handle
			return handle;
		}
	}

	internal class CallbackState {
		internal object Sender;
		internal EventArgs Args;
		internal EventHandler Handler;
		internal CallbackAsyncResult Completion;

		internal static CallbackState Create(EventHandler meth, object sender, EventArgs ea, CallbackAsyncResult handle) {
			CallbackState invoke = new CallbackState();
			invoke.Handler = meth;
			invoke.Sender = sender;
			invoke.Args = ea;
			invoke.Completion = handle;
			return invoke;
		}

		internal static IntPtr CreateHandle(EventHandler meth, object sender, EventArgs ea, CallbackAsyncResult handle) {
			CallbackState invoke = Create(meth, sender, ea, handle);
			// The GCHandle keeps the state alive while only its integer value passes through the
			// message queue; whoever receives it must free it.
			return (IntPtr)GCHandle.Alloc(invoke);
		}

		internal static CallbackState FromHandle(IntPtr ptr) {
			return FromHandle(ptr, true);
		}

		/// <summary>
		/// With free set to false the handle stays allocated and the caller must free it later.
		/// </summary>
		internal static CallbackState FromHandle(IntPtr ptr, bool free) {
			GCHandle handle = (GCHandle)ptr;
			CallbackState data = (CallbackState)handle.Target;
			if (free == true) {
				handle.Free();
			}
			return data;
		}
	}

	internal class CallbackAsyncResult : IAsyncResult, IDisposable {
		internal object State;
		internal ManualResetEvent Event;
		internal bool CompletedSync;
		internal bool Done;

		internal CallbackAsyncResult(object state) {
			this.State = state;
			this.Event = new ManualResetEvent(false);
		}

		internal void Complete() {
			this.Done = true;
			this.Event.Set();
		}

		public object AsyncState {
			get {
				return State;
			}
		}

		public WaitHandle AsyncWaitHandle {
			get {
				return Event;
			}
		}

		public bool CompletedSynchronously {
			get {
				return CompletedSync;
			}
		}

		public bool IsCompleted {
			get {
				return Done;
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing) {
			if (disposing == true) {
				if (Event != null) {
					Event.Close();
					Event = null;
				}
			}
		}
	}
}
