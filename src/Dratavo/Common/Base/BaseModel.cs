using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dratavo.Common.Base
{
    [Serializable]
    public abstract class BaseModel : BaseClass
    {
        /// <summary>
        /// A mapping of the "source" properties to the "destination/mapped" properties, to trigger events for computed properties.
        ///
        /// Example: "Name" is source, "ComputedFullName" is the destination/mapped property.
        /// If any of the "source/supplier" properties change, the destinaiton property will have it's change event raised.
        /// </summary>
        protected abstract Dictionary<string, string[]> PropertyMap { get; }

        /// <summary>
        /// A name listed under several sources appears once per listing and is raised that many
        /// times.
        /// </summary>
        private IEnumerable<string> AllMappedProperties => PropertyMap.Values.SelectMany( v => v );

        protected virtual PropertyMapMode PropertyMapMode => PropertyMapMode.OptOut;

        /// <summary>
        /// Registering the same entity twice subscribes it twice. The handler is attached before
        /// any raise, so it stays attached even if the raise throws in OptOut mode.
        /// </summary>
        protected void RegisterProperyChanged( INotifyPropertyChanged entity, bool? raiseAll = null ) {
            if ( PropertyMap is null || entity is null ) {
                return;
            }

            entity.PropertyChanged += Entity_PropertyChanged;
            if ( raiseAll == null && PropertyMapMode == PropertyMapMode.OptIn ) {
                raiseAll = true; //If the behaviour is OptIn, we should always raise all mapped properties, because typical behavior is to assume OptOut
            }
            if ( raiseAll == true ) {
                RaiseAllMappedPropertyChangedEvents(); //We must raise events on all dependent/mapped properties to reflect the initial state of this model
            }
        }

        protected void RaiseAllMappedPropertyChangedEvents() {
            if ( PropertyMapMode == PropertyMapMode.OptOut ) {
                throw new Exception( $"PropertyMapMode is {PropertyMapMode.OptOut}, which does not support RaiseAllMappedPropertyChangedEvents" );
            }
            // The handler is read once so the null check and every invocation use the same
            // delegate.
            var changedHandler = PropertyChangedHandler;
            if ( changedHandler is null ) {
                return;
            }
            foreach ( string property in AllMappedProperties ) {
                changedHandler.Invoke( this, new PropertyChangedEventArgs( property ) );
            }
        }

        protected void UnregisterProperyChanged( INotifyPropertyChanged entity ) {
            if ( PropertyMap is null || entity is null ) {
                return;
            }

            entity.PropertyChanged -= Entity_PropertyChanged;
        }

        /// <summary>
        /// A mapped source raises only its listed names, not itself, so list it too if it should be
        /// forwarded. Unmapped names are dropped in OptIn mode and forwarded unchanged otherwise.
        /// </summary>
        protected virtual void Entity_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
            var changedHandler = PropertyChangedHandler;
            if ( changedHandler is null ) {
                return;
            }

            if ( e.PropertyName != null && PropertyMap.TryGetValue( e.PropertyName, out string[] mapped ) ) {
                foreach ( string property in mapped ) {
                    changedHandler.Invoke( this, new PropertyChangedEventArgs( property ) );
                }
            } else if ( PropertyMapMode != PropertyMapMode.OptIn ) { //If the map is strict, we don't "double-raise" the property
                //We don't have a mapping, assume the properties are 1:1
                changedHandler.Invoke( this, e );
            }
        }
    }
}
