using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;

namespace Dalrilor.Common
{
    /// <summary>
    /// Implements the <see cref="INotifyPropertyChanged" /> interface by making the
    /// <see cref="M:PropertyChanged" /> event occur when the value of a property of
    /// an instance of this class changes.
    /// </summary>
    /// <remarks>
    /// Inherit from this class instead of <see cref="INotifyPropertyChanged" />
    /// to implement property changed notifactions in a database-friendly way.
    /// </remarks>
    public class ActiveDataObject : INotifyPropertyChanged, INotifyDirtyData, IDataErrorInfo, INotifyDataErrorInfo
    {
        private readonly Collection<INotifyDirtyData> children = new Collection<INotifyDirtyData>();
        private ValidationContext validationContext;
        private List<ValidationResult> validationResults;

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ActiveDataObject" /> class.
        /// </summary>
        public ActiveDataObject()
        {
            this.validationContext = new ValidationContext(this);
            this.validationResults = new List<ValidationResult>();

            // Changes to these names neither mark the object dirty nor raise an extra Error
            // notification. Derived classes may add names to exclude more properties.
            this.IgnoredPropertyNames = new List<string> {"IsDirty", "Error"};

            // Runs before any derived constructor body, so the first results reflect default
            // values. No one can be subscribed yet, so this raises no events to listeners.
            this.Validate();
        }
        #endregion Constructors and Destructors

        #region Public Events

        /// <summary>
        ///     Occurs when the value of the <see cref="M:IsDirty" /> property has changed.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        /// <summary>
        ///     Occurs when the value of a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Validated;

        #endregion Public Events
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #region Public Properties
        /// <summary>
        ///     Gets a message that describes any validation errors for this instance.
        /// </summary>
        public string Error
        {
            get
            {
                // Yields an empty string when there are no errors.
                string[] messages = this.validationResults.Select(x => x.ErrorMessage).ToArray();
                return string.Join(Environment.NewLine, messages);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether any of the data objects properties
        ///     contain a change.
        /// </summary>
        public bool IsDirty { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the current object has validation errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return this.validationResults.Count > 0;
            }
        }

        /// <summary>
        ///     Tells the class to ignore events or not
        /// </summary>
        public bool IsOpening { get; set; }
        protected List<string> IgnoredPropertyNames { get; private set; }

        /// <summary>
        ///     Gets the <see cref="T:System.String" /> with the specified property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>
        ///     The string containing information about the errors in the
        ///     specified property.
        /// </returns>
        public string this[string propertyName]
        {
            get
            {
                // Results without member names never appear here, only in Error.
                string[] messages = this.validationResults
                    .Where(x => x.MemberNames.Contains(propertyName))
                    .Select(x => x.ErrorMessage)
                    .ToArray();

                return string.Join(Environment.NewLine, messages);
            }
        }
        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        ///     Makes <see cref="M:IsDirty" /> equal to false.
        /// </summary>
        public virtual void ClearDirty()
        {
            this.IsDirty = false;

            // Clears registered children as well. The notification below fires even if nothing was
            // dirty.
            foreach (INotifyDirtyData child in this.children)
            {
                child.ClearDirty();
            }

            //// Make sure bindings get updated
            this.OnDirtyChanged();
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return this.validationResults
                .Where(x => x.MemberNames.Contains(propertyName))
                .Select(x => x.ErrorMessage);
        }

        public IReadOnlyList<ValidationResult> GetValidationResults()
        {
            return this.validationResults;
        }

        public void Validate()
        {
            // A null property name in the args stands for the whole object.
            this.Validate(this, new DataErrorsChangedEventArgs(null));
        }

        protected void OnDirtyChanged()
        {
            this.OnPropertyChanged("IsDirty");

            if (this.IsDirtyChanged != null)
            {
                this.IsDirtyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Raises the <see cref="M:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // While opening, validation, change notifications and dirty marking are all suppressed
            // for property changes made through this method.
            if (this.IsOpening)
            {
                return;
            }

            // Validate raises OnPropertyChanged("Error"). Skipping validation for Error and
            // IsDirty keeps Validate from re-entering itself through its own notifications.
            if (propertyName != "Error" && propertyName != "IsDirty")
            {
                this.Validate(this, new DataErrorsChangedEventArgs(propertyName));
            }

            // Notify Property has been changed and value is given to binding instance.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

                // Disable for IsDirty and Error properties
                if (!this.IgnoredPropertyNames.Contains(propertyName))
                {
                    // Lets bound views re-read the Error text after any tracked property changes.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Error"));
                }
            }

            // Only the first tracked change raises IsDirtyChanged. Later changes find IsDirty
            // already true and stay silent.
            if (!this.IsDirty)
            {
                // Disable for IsDirty property
                if (!this.IgnoredPropertyNames.Contains(propertyName))
                {
                    this.IsDirty = true;

                    this.OnDirtyChanged();
                }
            }
        }

        protected void OnErrorsChanged(string propertyName)
        {
            var handler = this.ErrorsChanged;
            if (handler != null)
            {
                handler(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        protected void Validate(object sender, DataErrorsChangedEventArgs e)
        {
            var newValidationResults = new List<ValidationResult>();
            // Passing true checks every property-level attribute, not only Required. The results
            // list is rebuilt on each run.
            Validator.TryValidateObject(this, this.validationContext, newValidationResults, true);

            // Remove and add results individually, instead of doing
            // this.validationResults.AddRange(newValidationResults);
            // so that we can report individual property changes
            var removedResults = this.validationResults
                .Where(validationResult => !newValidationResults.Contains(validationResult, ValidationResultEqualityComparer.Instance))
                .ToArray();

            var addedResults = newValidationResults
                .Where(validationResult => !this.validationResults.Contains(validationResult, ValidationResultEqualityComparer.Instance))
                .ToArray();

            var changedResults = removedResults.Union(addedResults).ToArray();

            // One ErrorsChanged per distinct member name. For example, removing {"Name"} and
            // adding {"Name"} and {"Age"} raises it once for Name and once for Age. Results with
            // no member names raise no ErrorsChanged and surface only through Error.
            var changedProperties = new HashSet<string>(changedResults.SelectMany(x => x.MemberNames));

            foreach (var property in changedProperties)
            {
                this.OnErrorsChanged(property);
            }

            // The list is replaced rather than mutated. A list returned earlier by
            // GetValidationResults keeps the old results.
            this.validationResults = newValidationResults;

            // Update the error property.
            if (changedResults.Length > 0)
            {
                this.OnPropertyChanged(nameof(this.Error));
            }

            if (this.Validated != null)
            {
                this.Validated(this, EventArgs.Empty);
            }
        }

        protected void RegisterChildCollection<T>(ObservableCollection<T> child) where T : ActiveDataObject
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            // Only items that arrive in later change notifications get registered. Items already
            // in the collection at this point do not.
            child.CollectionChanged += this.ChildCollectionChanged<T>;
        }

        protected void RegisterChildDictionary<TKey, TValue>(ObservableDictionary<TKey, TValue> child) where TValue : ActiveDataObject
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            // The dictionary itself is tracked as a child, and each value is tracked separately as
            // it is added.
            this.RegisterChild(child);

            child.CollectionChanged += this.ChildDictionaryCollectionChanged<TKey, TValue>;
        }

        protected void RegisterChild<T>(T child) where T : INotifyDirtyData, INotifyPropertyChanged, INotifyDataErrorInfo
        {
            if (child == null)
            {
                return;
            }

            child.IsDirtyChanged += this.ChildIsDirtyChanged;
            child.PropertyChanged += this.ChildPropertyChanged;
            // The parent re-validates itself whenever a child's errors change.
            child.ErrorsChanged += this.Validate;

            // ClearDirty walks this list. Registering the same child twice adds it twice and
            // doubles its subscriptions.
            this.children.Add(child);
        }

        protected void UnregisterChild<T>(T child) where T : INotifyDirtyData, INotifyPropertyChanged, INotifyDataErrorInfo
        {
            if (child == null)
            {
                return;
            }

            child.IsDirtyChanged -= this.ChildIsDirtyChanged;
            child.PropertyChanged -= this.ChildPropertyChanged;
            child.ErrorsChanged -= this.Validate;

            this.children.Remove(child);
        }

        private void ChildIsDirtyChanged(object sender, EventArgs e)
        {
            var data = (INotifyDirtyData)sender;

            // Dirtiness only propagates upward. A child turning clean never clears the parent.
            if (data.IsDirty)
            {
                this.IsDirty = true;
                this.OnDirtyChanged();
            }
        }

        private void ChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A child's Error change re-validates the parent and refreshes its Error binding.
            if (e.PropertyName == nameof(this.Error))
            {
                this.Validate();
                this.OnPropertyChanged(nameof(this.Error));
            }
        }

        /// <summary>
        /// A reset, which Clear raises, lists no old items, so the children of the item type that
        /// the collection no longer holds are unregistered here.
        /// </summary>
        private void UnregisterChildrenNotIn<T>(IEnumerable<T> items) where T : ActiveDataObject
        {
            foreach (T child in this.children.OfType<T>().Except(items).ToArray())
            {
                this.UnregisterChild(child);
            }
        }

        private void ChildCollectionChanged<T>(object sender, NotifyCollectionChangedEventArgs e) where T : ActiveDataObject
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.UnregisterChildrenNotIn((IEnumerable<T>)sender);
            }

            if (e.NewItems != null)
            {
                foreach (ActiveDataObject child in e.NewItems)
                {
                    this.RegisterChild(child);
                }
            }

            if (e.OldItems != null)
            {
                foreach (ActiveDataObject child in e.OldItems)
                {
                    this.UnregisterChild(child);
                }
            }

            this.IsDirty = true;
            this.OnDirtyChanged();
            this.Validate(sender, new DataErrorsChangedEventArgs(null));
        }

        private void ChildDictionaryCollectionChanged<TKey, TValue>(object sender, NotifyCollectionChangedEventArgs e) where TValue : ActiveDataObject
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.UnregisterChildrenNotIn(((IDictionary<TKey, TValue>)sender).Values);
            }

            if (e.NewItems != null)
            {
                foreach (KeyValuePair<TKey, TValue> child in e.NewItems)
                {
                    this.RegisterChild(child.Value);
                }
            }

            if (e.OldItems != null)
            {
                foreach (KeyValuePair<TKey, TValue> child in e.OldItems)
                {
                    this.UnregisterChild(child.Value);
                }
            }

            this.Validate(sender, new DataErrorsChangedEventArgs(null));
        }
        #endregion
    }
}
