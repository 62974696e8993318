/*
 * Turns a chat message into a processor result: HasMatch filters the message, the statically
 * registered factory builds a control, and FactoryMethod wraps it with IsDeferred. RegisterControl
 * must run before Process, since any exception, including a missing factory, is logged and yields
 * null.
 */
using System;
using Dratavo.Logging;
using Dratavo.Radium.Chat.Processors;
using System.Windows.Controls;

namespace Dratavo.Radium.Chat
{
	public abstract  class BaseChatProcessor<TSelf, TControl> : IChatProcessor
	{
		public Func<Object, Boolean, IChatProcessorResult> FactoryMethod { get; set; }
		/// <summary>
		/// Each closed TSelf/TControl pair has its own copy of this field, and a later
		/// RegisterControl call replaces the earlier factory.
		/// </summary>
		protected static Func<string, TControl> _controlFunc;

		public static void RegisterControl(Func<string, TControl> func)
		{
			_controlFunc = func;
		}

		protected Object CreateControl(String message)
		{
			return _controlFunc(message);
		}

		protected virtual Boolean HasMatch(String message)
		{
			return true;
		}

		protected virtual Boolean IsDeferred
		{
			get { return false; }
		}

		public virtual IChatProcessorResult Process(String message)
		{
			try
			{
				if (!HasMatch(message))
					return null;

				var control = CreateControl(message);
				if (control == null)
					return null;

				return FactoryMethod(control, IsDeferred);
			}
			catch (Exception ex)
			{
				Dratavo.Logging.Logger.Error(ex);
			}
			return null;
		}

	}


	public class BaseProcessorControl : UserControl
	{
	    
	}
}
