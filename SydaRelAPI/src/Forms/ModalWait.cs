/*
 * Shows a wait form with a progress control and, on request, animates it from a second thread. The
 * constructor sets up the control. StartProgress shows the form on the thread that created it.
 * Close marks the object closed under syncRoot and closes the form, and after that the members
 * that check the flag throw.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using SydaRel.API.ClassManagement;

namespace SydaRel.API.Forms
{
	/// <summary>
	/// This class is thread safe.
	/// </summary>
	public class ModalWait
	{
		readonly WaitForm form;
		readonly IWaitControl waitControl;
		bool closed;
		/// <summary>
		/// Guards the closed flag and every form access made from the animation thread.
		/// </summary>
		object syncRoot = new object();
		
		
		/// <summary>
		/// Uses a default maximum of 1000 steps.
		/// </summary>
		public ModalWait(string message)
			: this(message, 1000)
		{
		}
		public ModalWait(string message, int maxValue)
		{
			form = new WaitForm();
			waitControl = form.GetWaitControl();
			
			waitControl.MaxValue = maxValue;
			waitControl.CanCancel = false;
			waitControl.Message = message;
		}

		public IWaitControl WaitControl
		{
			get
			{
				lock(syncRoot)
				{
					if(closed)
						throw new ApplicationException("Object closed.");
					
					return waitControl;
				}
			}
		}
		
		public bool TopMost
		{
			set
			{
				lock(syncRoot)
				{
					if(closed)
						throw new ApplicationException("Object closed.");
					
					if(form.InvokeRequired)
						throw new ApplicationException("InvokeRequired, check thread.");

					form.TopMost = value;
				}
			}
			get
			{
				lock(syncRoot)
				{
					if(closed)
						throw new ApplicationException("Object closed.");

					return form.TopMost;
				}
			}
		}
		
		
		void AnimateThread()
		{
			while(true)
			{
				Thread.Sleep(100);

				// Only the check is locked. Invoke runs outside the lock because
				// AnimateThreadMethod and Close take syncRoot on the form's thread, so holding it
				// here while Invoke waits for that thread would deadlock.
				lock(syncRoot)
				{
					if(form.IsDisposed || closed)
						break;
				}
				
				// If the form is disposed between the check and the Invoke, the resulting
				// ObjectDisposedException ends the loop.
				try
				{
					form.Invoke(new MethodInvoker(AnimateThreadMethod));
				}
				catch(ObjectDisposedException)
				{
					break;
				}
			}
		}
		
		void AnimateThreadMethod()
		{
			lock(syncRoot)
			{
				if(closed)
					return;

				waitControl.DoAnimate();
			}
		}

		public void StartNoProgress()
		{
			if(closed)
				throw new ApplicationException("Object closed.");

			if(form.InvokeRequired)
				throw new ApplicationException("InvokeRequired, check thread.");
			
			// Setting the value to the maximum shows a full bar, so no partial progress is
			// implied.
			waitControl.Value = waitControl.MaxValue;
			StartProgress(false);
		}
		
		public void StartProgress()
		{
			if(closed)
				throw new ApplicationException("Object closed.");

			StartProgress(false);
		}
		
		public void StartProgress(bool selfAnimate)
		{
			if(closed)
				throw new ApplicationException("Object closed.");

			if(form.InvokeRequired)
				throw new ApplicationException("InvokeRequired, check thread.");

			form.Show();
			
			if(selfAnimate)
			{
				waitControl.Animate = true;
				Thread th = new Thread(new ThreadStart(AnimateThread));
				th.Start();
			}
		}
		
		public void Close()
		{
			lock(syncRoot)
			{
				if(form.InvokeRequired)
					throw new ApplicationException("InvokeRequired, check thread.");
				
				closed = true;
				form.Close();
			}
		}
	}
}
