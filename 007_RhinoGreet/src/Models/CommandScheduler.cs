/*
 * Holds actions until SetReady, then hands them to the Rhino UI thread through
 * RhinoApp.InvokeOnUiThread; once ready, Post forwards each action at once. All state is guarded
 * by m_gate, and m_flushing keeps a second SetReady from draining the queue at the same time.
 */
using Rhino;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace RhinoGreet.Models
{
	internal class CommandScheduler
	{
		protected readonly object m_gate = new object();
		protected readonly Queue<Action> m_pending = new Queue<Action>();
		protected bool m_ready = false;
		private bool m_flushing = false;

		public bool IsReady
		{
			get
			{
				lock (m_gate)
				{
					return m_ready;
				}
			}
		}

		public void SetReady()
		{
			lock (m_gate)
			{
				if (m_ready || m_flushing)
				{
					return;
				}
				m_flushing = true;
			}

			// Drains in rounds. Posts made during Flush still queue because m_ready stays false,
			// and m_ready flips only under the lock once the queue is seen empty, so nothing is
			// left behind.
			while (true)
			{
				lock (m_gate)
				{
					if (m_pending.Count == 0)
					{
						m_ready = true;
						m_flushing = false;
						return;
					}
				}
				Flush();
			}
		}

		public void Post(Action? command)
		{
			if (command is null)
			{
				return;
			}

			bool ready;
			lock (m_gate)
			{
				ready = m_ready;
				if (!ready)
				{
					m_pending.Enqueue(command);
				}
			}

			if (ready)
			{
				Invoke(command);
			}
		}

		protected void Flush()
		{
			Action[] commands;
			lock (m_gate)
			{
				commands = m_pending.ToArray();
				m_pending.Clear();
			}

			foreach (Action command in commands)
			{
				Invoke(command);
			}
		}

		protected static void Invoke(Action command)
		{
			RhinoApp.InvokeOnUiThread(command);
		}
	}
}
