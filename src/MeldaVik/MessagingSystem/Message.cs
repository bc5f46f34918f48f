/*
 * Abstract base for messages that carry a name, a broadcast flag and a priority.
 */
namespace MeldaVik.MessagingSystem
{
	using UnityEngine;

	public abstract class Message
	{
		//--------------------------------------------------------------------------
		// PUBLIC FIELDS
		//--------------------------------------------------------------------------

		public string	    Name;
		public bool			CanBroadcast ;
        public MessagePriority Priority;

		//--------------------------------------------------------------------------
		// CONSTRUCTOR
		//--------------------------------------------------------------------------

		/// <summary>
		/// Default constructor
		/// </summary>
		public Message()
		{
			// GetType returns the runtime subclass, so each message is named after its concrete
			// class rather than "Message".
			this.Name = this.GetType().Name;
		}
	}
}
