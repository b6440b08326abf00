/*
 * Keeps bindable property values in a dictionary keyed by the calling property's name and raises
 * PropertyChanged when they change, and hands out cancellation tokens for one operation at a time.
 * A view model reads OperationToken before awaiting work, calls CancelCurrentOperation to stop it,
 * and checks LastOperationCancelled afterwards. All three go through one lock, so swapping the
 * source and recording the last source stay consistent with each other.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using GardaRia.Adapters;

namespace GardaRia.Screens
{
    /// <summary>
    /// Base of every view model: property storage with change notification, the dialogs adapter
    /// and one cancellable operation at a time.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Keyed by the member name that CallerMemberName supplies, so each property using GetValue
        /// and SetValue gets its own slot.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly object _operationLock = new object();
        private CancellationTokenSource _operationSource = new CancellationTokenSource();
        /// <summary>
        /// The source handed out by the latest OperationToken read; it stays null until the first
        /// read and is not replaced by CancelCurrentOperation.
        /// </summary>
        private CancellationTokenSource _lastOperationSource;

        protected ViewModelBase()
        {
        }

        protected ViewModelBase(IExtendedUserDialogsAdapter dialogs)
        {
            UserDialogs = dialogs;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected IExtendedUserDialogsAdapter UserDialogs { get; }

        public virtual bool IsBusy
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// The token of the current operation; it is cancelled by CancelCurrentOperation.
        /// </summary>
        protected CancellationToken OperationToken
        {
            get
            {
                lock (_operationLock)
                {
                    // Recording the source here lets LastOperationCancelled answer for this token
                    // even after CancelCurrentOperation has swapped in a new source.
                    _lastOperationSource = _operationSource;
                    return _operationSource.Token;
                }
            }
        }

        /// <summary>
        /// True when the operation that last took OperationToken was cancelled.
        /// </summary>
        protected bool LastOperationCancelled
        {
            get
            {
                lock (_operationLock)
                {
                    // Example: reading OperationToken and then calling CancelCurrentOperation
                    // gives true; reading OperationToken again gives false, since the fresh source
                    // is then recorded.
                    return _lastOperationSource?.IsCancellationRequested == true;
                }
            }
        }

        /// <summary>
        /// Cancels the running operation; the next one gets a fresh token.
        /// </summary>
        public void CancelCurrentOperation()
        {
            lock (_operationLock)
            {
                _operationSource.Cancel();
                _operationSource = new CancellationTokenSource();
            }
        }

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            // An unset property reads as default, so IsBusy starts false; a stored value of
            // another type makes the cast throw.
            return _values.TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }

        /// <summary>
        /// Raises PropertyChanged only when the value changes.
        /// </summary>
        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            // A missing key skips the comparison, so the first set raises PropertyChanged even
            // when it assigns the default.
            if (_values.TryGetValue(propertyName, out var old) && EqualityComparer<T>.Default.Equals((T)old, value))
            {
                return;
            }

            _values[propertyName] = value;
            RaisePropertyChanged(propertyName);
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);

            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                RaisePropertyChanged(propertyName);
            }
        }
    }
}
