/*
 * Describes a property change of an element inside a collection as a Replace event whose old and
 * new item are both the sender. It carries the property name and a sticky IsLiveProperty flag, and
 * its internal helpers split it into a Remove and an Add event.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Dratavo.Radium.Collections;

[Serializable]
public class ItemPropertyChangedEventArgs : NotifyCollectionChangedEventArgs
{
	private readonly object _sender;

	private readonly string _propertyName;

	private bool _isLiveProperty;

	public object Sender => _sender;

	public string PropertyName => _propertyName;

	public bool IsLiveProperty
	{
		get
		{
			return _isLiveProperty;
		}
		set
		{
			// Assigning false never clears the flag; once it is true, it stays true until Reset.
			_isLiveProperty |= value;
		}
	}

	public ItemPropertyChangedEventArgs(PropertyChangedEventArgs e, object sender = null, int index = -1)
		: base(NotifyCollectionChangedAction.Replace, sender, sender, index)
	{
		if (e == null)
		{
			throw new ArgumentNullException("e");
		}
		_sender = sender;
		_propertyName = e.PropertyName;
	}

	internal void Reset()
	{
		_isLiveProperty = false;
	}

	internal NotifyCollectionChangedEventArgs RemoveEventArgs()
	{
		return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, base.OldItems, base.OldStartingIndex);
	}

	internal NotifyCollectionChangedEventArgs AddEventArgs()
	{
		return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, base.NewItems, base.NewStartingIndex);
	}
}
