/*
 * Makes a WPF UIElement a drop zone that passes dropped data to handlers registered per type. The
 * constructor turns on AllowDrop and subscribes either the preview or the normal drag events, and
 * Dispose removes that same set, so the preview flag must not change between them. DragOver
 * rejects data that no handler accepts, and Drop runs one handler whose type the data holds.
 * CanDrop is recomputed through a weak listener whenever the DragDropManager singleton reports a
 * change to its Data property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Dratavo.Common.Base;
using Dratavo.Logging;

namespace Dratavo.Radium.DragDrop
{
	public partial class DropTarget : BaseClass, IWeakEventListener, IDisposable
	{
		/// <summary>
		/// Keyed by Type, so calling Add twice with the same T makes Dictionary.Add throw an
		/// ArgumentException.
		/// </summary>
		private readonly Dictionary<Type, Action<IDataObject>> handlers = new Dictionary<Type, Action<IDataObject>>();
		private readonly UIElement element;
		private readonly bool preview;

		private bool canDrop;

		private bool isDragOver;

		public bool CanDrop

		{

			get

			{

				bool result = canDrop;

				return result;

			}

			private set

			{

				SetField<bool>(ref canDrop, value, "CanDrop");

			}

		}

		public bool IsDragOver

		{

			get

			{

				bool result = isDragOver;

				return result;

			}

			private set

			{

				SetField<bool>(ref isDragOver, value, "IsDragOver");

			}

		}

		public DropTarget(UIElement element, bool preview = false)
		{
			this.element = element;
			this.preview = preview;
			this.element.AllowDrop = true;
			if (this.preview)
			{
				this.element.PreviewDragEnter += DragEnter;
				this.element.PreviewDragLeave += DragLeave;
				this.element.PreviewDragOver += DragOver;
				this.element.PreviewDrop += Drop;
			}
			else
			{
				this.element.DragEnter += DragEnter;
				this.element.DragLeave += DragLeave;
				this.element.DragOver += DragOver;
				this.element.Drop += Drop;
			}
			PropertyChangedEventManager.AddListener(Dratavo.Common.Base.BaseSingleton<DragDropManager>.Instance, this, "Data");
		}

		void IDisposable.Dispose()
		{
			element.AllowDrop = false;
			if (preview)
			{
				element.PreviewDragEnter -= DragEnter;
				element.PreviewDragLeave -= DragLeave;
				element.PreviewDragOver -= DragOver;
				element.PreviewDrop -= Drop;
			}
			else
			{
				element.DragEnter -= DragEnter;
				element.DragLeave -= DragLeave;
				element.DragOver -= DragOver;
				element.Drop -= Drop;
			}
		}

		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
		{
			PropertyChangedEventArgs propertyChangedEventArgs = args as PropertyChangedEventArgs;
			if (managerType == typeof(PropertyChangedEventManager) && propertyChangedEventArgs != null && propertyChangedEventArgs.PropertyName == "Data")
			{
				// Reads the manager's current data, which may be null when no drag is in progress,
				// so CanDrop then becomes false.
				IDataObject dataObject = Dratavo.Common.Base.BaseSingleton<DragDropManager>.Instance.Data;
				CanDrop = (dataObject != null && HasHandlerFor(dataObject));
			}
			// Returns true for every delivered event, including ones it ignores.
			return true;
		}

		public void Add<T>(Action<T> handler)
		{
			handlers.Add(typeof(T), delegate(IDataObject d)
			{
				// Adapts the untyped IDataObject to the handler's T by fetching the data under
				// that type.
				handler(d.GetData<T>());
			});
		}

		public void DragEnter(object sender, DragEventArgs e)
		{
			try
			{
				IsDragOver = true;
			}
			catch (Exception exception)
			{
				Logger.Error(exception, null, null);
			}
		}

		public void DragLeave(object sender, DragEventArgs e)
		{
			try
			{
				IsDragOver = false;
			}
			catch (Exception exception)
			{
				Logger.Error(exception, null, null);
			}
		}

		public void DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// Only a rejection sets Effects and Handled; otherwise the effects WPF chose stay
				// as they are.
				if (!HasHandlerFor(e.Data))
				{
					e.Effects = DragDropEffects.None;
					e.Handled = true;
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception, null, null);
			}
		}

		public void Drop(object sender, DragEventArgs e)
		{
			try
			{
				// Tries pairs in dictionary enumeration order, so if the data holds several
				// registered types, only one handler runs.
				KeyValuePair<Type, Action<IDataObject>> keyValuePair = handlers.FirstOrDefault((KeyValuePair<Type, Action<IDataObject>> kvp) => e.Data.HasData(kvp.Key));
				// FirstOrDefault returns a default pair, with null key and delegate, when nothing
				// matches.
				if (!keyValuePair.IsDefaultValue())
				{
					keyValuePair.Value(e.Data);
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception, null, null);
			}
			// Sits outside the try so IsDragOver is reset even when the handler throws, since the
			// drop ends the drag.
			DragLeave(sender, e);
		}
	}
}
