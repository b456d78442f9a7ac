// Stand-in for the Firebase Unity SDK (Firebase.Extensions): runs a task's continuation on Unity's
// main thread, at the start of the frame after the task has ended.
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
	public static class TaskExtension
	{
		public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
		{
			TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
			task.ContinueWith(t => UnityEngine.Engine.Post(() =>
			{
				try
				{
					continuation(t);
					done.SetResult(true);
				}
				catch (Exception e)
				{
					done.SetException(e);
				}
			}));
			return done.Task;
		}
	}
}
