using System;

namespace SydaRel.API.Forms
{
	public interface IWaitControl
	{		
		/// <summary>
		/// True once the user has cancelled; read it to stop the running operation.
		/// </summary>
		bool Canceled
		{
			get;
		}

		event EventHandler OnCancelOperation;

		/// <summary>
		/// Value is expected to lie between MinValue and MaxValue.
		/// </summary>
		int MinValue
		{
			get;
			set;
		}

		int MaxValue
		{
			get;
			set;
		}

		int Value
		{
			get;
			set;
		}

		System.String Message
		{
			get;
			set;
		}

		System.String ProgressComment
		{
			get;
			set;
		}

		/// <summary>
		/// Animate value - boolean
		/// </summary>

		bool Animate
		{
			get;
			set;
		}

		/// <summary>
		/// Pause beetween pictures
		/// </summary>

		TimeSpan AnimateHalf
		{
			get;
			set;
		}

		/// <summary>
		/// If true, user can cancel operation
		/// </summary>

		bool CanCancel
		{
			// Canceling is possible only when this is true.
			get;
			set;
		}

		/// <summary>
		/// For next half picture
		/// </summary>

		void DoAnimate();
	}
}
