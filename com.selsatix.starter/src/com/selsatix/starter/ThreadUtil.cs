/*
 * Runs an action on a thread pool worker and lets a Unity coroutine wait for it. WaitForJob queues
 * the task together with a new ThreadState and yields a JobYieldInstruction. That instruction
 * keeps reporting true until the worker sets complete. Only an exception message reaches onResult,
 * and a successful run calls nothing.
 */
using System;
using System.Collections;
using System.Threading;

namespace com.selsatix.starter {
	internal class ThreadState {
		public volatile bool complete;
		public Exception error;
	}

	internal class JobYieldInstruction : IEnumerator {
		private readonly ThreadState state;
		private readonly Action<string> onResult;

		internal JobYieldInstruction(ThreadState threadState, Action<string> callback) {
			this.state = threadState;
			this.onResult = callback;
		}

		public bool MoveNext() {
			if (!state.complete) {
				// Returning true keeps the coroutine waiting so MoveNext is polled again later.
				return true;
			}

			if (state.error != null) {
				onResult?.Invoke(state.error.Message);
			}
			return false;
		}
		public void Reset() { }
		public object Current { get { return null; } }
	}

	public class ThreadUtil {
		private static bool init = false;

		private static void Init() {
			// Worker and I/O completion threads are capped at 10 each, once, on the first
			// WaitForJob.
			ThreadPool.SetMaxThreads(10, 10);
			init = true;
		}

		private static void Invoke(Action task, object obj) {
			var state = obj as ThreadState;
			try {
				task.Invoke();
			} catch (Exception error) {
				state.error = error;
			}
			// complete is set after error, whether or not the task threw, so the waiting coroutine
			// sees any error once it stops.
			state.complete = true;
		}

		public static IEnumerator WaitForJob(Action task, Action<string> onResult = null) {
			if (!init) {
				Init();
			}
			var state = new ThreadState();

			ThreadPool.QueueUserWorkItem((obj) => {
				Invoke(task, obj);
			}, state);
			yield return new JobYieldInstruction(state, onResult);
		}
	}
}
