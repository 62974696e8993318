/*
 * Holds one chat entry (its sender, whether it is the user's own, its kind, time received and
 * text) plus flags marking its place in a run of grouped messages. Each setter passes the new
 * value and the property's name to the inherited SetField.
 */
using Dratavo.Common.Base;
using System;

namespace Dratavo.Radium.Voice
{
	public class ChatEntry : BaseClass
	{
        private VoiceUser _sender;
        public VoiceUser Sender
        {
			get { return _sender; }
			set { SetField(ref _sender, value, "Sender"); }
        }

        private bool _isSelfMessage;
        public bool IsSelfMessage
        {
			get { return _isSelfMessage; }
			set { SetField(ref _isSelfMessage, value, "IsSelfMessage"); }
        }

		private ChatEntryType _entryType;
		public ChatEntryType EntryType
		{
			get { return _entryType; }
			set { SetField(ref _entryType, value, "EntryType"); }
		}

        private DateTime _dateReceived;
        public DateTime DateReceived
        {
			get { return _dateReceived; }
			set { SetField(ref _dateReceived, value, "DateReceived"); }
        }

        private string _message;
        public string Message
        {
			get { return _message; }
			set { SetField(ref _message, value, "Message"); }
        }

		/// <summary>
		/// Both grouping flags start true, so an entry not yet placed in a group counts as a group
		/// of one.
		/// </summary>
		private bool _isFirstGroupedMessage = true;
		public bool IsFirstGroupedMessage
		{
			get { return _isFirstGroupedMessage; }
			set { SetField(ref _isFirstGroupedMessage, value, "IsFirstGroupedMessage"); }
		}

		private bool _isLastGroupedMessage = true;
		public bool IsLastGroupedMessage
		{
			get { return _isLastGroupedMessage; }
			set { SetField(ref _isLastGroupedMessage, value, "IsLastGroupedMessage"); }
		}

		/// <summary>
		/// Defaults to false, unlike the two grouping flags above.
		/// </summary>
		private bool _groupTimestamps = false;
		public bool GroupTimestamps
		{
			get { return _groupTimestamps; }
			set { SetField(ref _groupTimestamps, value, "GroupTimestamps"); }
		}

		/// <summary>
		/// Announces DateReceived as changed without touching the field, so listeners re-read the
		/// same timestamp.
		/// </summary>
		public void Refresh()
        {
			OnPropertyChanged("DateReceived");
        }
	}
}
