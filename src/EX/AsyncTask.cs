using System;
using System.Threading.Tasks;

namespace EX
{
	/// <summary>
	/// Runs one method on a background thread and keeps its result until EndMethod takes it.
	/// </summary>
	public class AsyncTask<T>
	{
		private Task<T> m_task;

		public bool IsRunning
		{
			get { return m_task != null && !m_task.IsCompleted; }
		}

		/// <summary>
		/// True while a finished result waits for EndMethod.
		/// </summary>
		public bool IsCompleted
		{
			get { return m_task != null && m_task.IsCompleted; }
		}

		public void StartMethod(Func<T> _method)
		{
			m_task = Task.Run(_method);
		}

		/// <summary>
		/// Returns the result, or re-throws what the method threw, and leaves the task idle.
		/// </summary>
		public T EndMethod()
		{
			Task<T> task = m_task;
			m_task = null;
			return task.GetAwaiter().GetResult();
		}
	}
}
