/*
 * Keeps property backing fields in sync and raises a change event that carries the property name,
 * the old value and the new value. Each DoChange overload writes the field and notifies only when
 * the new value differs from the current one, and a setter's own name is filled in as the property
 * name when none is passed. The generic overload for INotifyPropertyChanged values also subscribes
 * to the new child object, so the child's changes are raised again on this object under a combined
 * name. That subscription handler is stored per property name so it can be removed when the child
 * is replaced.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaldaRia
{
	using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
	using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

    public class NotifyPropertyChangedHelper : INotifyPropertyChanged
    {

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler that forwards each nested object's changes, by parent property name.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, PropertyChangedEventHandler> _childHandlers = new System.Collections.Generic.Dictionary<string, PropertyChangedEventHandler>();

        /// <summary>
        /// String != compares contents, so assigning an equal but separate string raises nothing. A
        /// null property name skips the event but still updates the field.
        /// </summary>
        internal void DoChange(ref string target, string source, [CallerMemberName] string propertyName = null)
        {
            if (target != source)
            {
                string old = target;
                target = source;

                if(propertyName != null)
                   NotifyPropertyChanged(propertyName, old, target);
            }
        }

        internal void DoChange(ref bool target, bool source, [CallerMemberName] string propertyName = null)
        {
            if (target != source)
            {
                bool old = target;
                target = source;
                if (propertyName != null)
                    NotifyPropertyChanged(propertyName, old, target);
            }
        }

        /// <summary>
        /// The lifted comparison treats null and 0 as different, so going from null to 0 counts as
        /// a change.
        /// </summary>
        internal void DoChange(ref int? target, int? source, [CallerMemberName]string propertyName = null)
        {
            if (target != source)
            {
                int? old = target;
                target = source;
                NotifyPropertyChanged(propertyName, old, target);
            }
        }

        internal void DoChange(ref MivolixNet.IPFlags? target, MivolixNet.IPFlags? source, [CallerMemberName]string propertyName = null)
        {
            if (target != source)
            {
                MivolixNet.IPFlags? old = target;
                target = source;
                NotifyPropertyChanged(propertyName, old, target);
            }
        }
        internal void DoChange(ref StateEnum target, StateEnum source, [CallerMemberName]string propertyName = null)
        {
            if (target != source)
            {
                StateEnum old = target;
                target = source;
                NotifyPropertyChanged(propertyName, old, target);
            }
        }

        internal void DoChange<T>(ref T target, T source, [CallerMemberName] string propertyName = null) where T : INotifyPropertyChanged
        {
            // Equals decides equality, so the child type's override (or reference identity)
            // controls whether a change fires. A null target changes only to a non-null source.
            if (target == null ? source != null : target.Equals(source) == false)
            {
                T old = target;
                target = source;
				NotifyPropertyChanged(propertyName, old, target);
                // The child must raise PropertyChangedExtendedEventArgs, or the cast in this
                // handler throws. Its changes are re-raised as "Parent  >  Child"; the replaced
                // child's are no longer.
                if (old != null && _childHandlers.TryGetValue(propertyName, out var forward))
                    old.PropertyChanged -= forward;
                // Assigning the dictionary entry overwrites the previous handler, so the next
                // replacement unsubscribes exactly the handler attached here. A null source leaves
                // no new subscription.
                if(source != null)
                    source.PropertyChanged += _childHandlers[propertyName] = (parent,info) => NotifyPropertyChangedChild(propertyName, info.PropertyName, ((PropertyChangedExtendedEventArgs)info).OldValue, ((PropertyChangedExtendedEventArgs)info).NewValue);
            }
        }
        /// <summary>
        /// Same comparison as the child overload but with no forwarding, so it works for any T. For
        /// a non-nullable value type, target == null is false and Equals decides.
        /// </summary>
        internal void DoChangeValue<T>(ref T target, T source, [CallerMemberName] string propertyName = null)
        {
            if (target == null ? source != null : target.Equals(source) == false)
            {
                T old = target;
                target = source;
                NotifyPropertyChanged(propertyName, old, target);
            }
        }
        internal void NotifyPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            // Old and new values are passed as object, so value types are boxed and listeners must
            // cast to read them.
            PropertyChanged?.Invoke(this, new PropertyChangedExtendedEventArgs(propertyName, oldValue, newValue));
        }
        private void NotifyPropertyChangedChild(string parent, string propertyName, object oldValue, object newValue)
        {
            // For example, parent "Address" and child "City" give "Address  >  City", with two
            // spaces on each side of the marker.
            NotifyPropertyChanged(parent + "  >  " + propertyName, oldValue, newValue);
        }
    }
}
