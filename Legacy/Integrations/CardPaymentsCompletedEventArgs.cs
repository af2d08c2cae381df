using System;
using System.ComponentModel;

namespace Torrador.DeviceManager.Legacy.Integrations
{
    /// <summary>
    /// The result of an asynchronous CardPayments call: the service's string answer.
    /// </summary>
    public abstract class CardPaymentsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        protected CardPaymentsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // RaiseExceptionIfNecessary throws when the call failed or was cancelled, so
                // reading Result on such a call never returns a value.
                this.RaiseExceptionIfNecessary();
                // Only the first element is read. An empty results array, or a first item that is
                // not a string, throws here.
                return (string)this.results[0];
            }
        }
    }

    /// <summary>
    /// The subclasses add nothing. Each only names the operation it completes, and only this
    /// assembly can create them.
    /// </summary>
    public class CardPaymentCompletedEventArgs : CardPaymentsCompletedEventArgs
    {
        internal CardPaymentCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public class ExtendedPaymentCompletedEventArgs : CardPaymentsCompletedEventArgs
    {
        internal ExtendedPaymentCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public class StatusCheckCompletedEventArgs : CardPaymentsCompletedEventArgs
    {
        internal StatusCheckCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public class ReferenceCardCompletedEventArgs : CardPaymentsCompletedEventArgs
    {
        internal ReferenceCardCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public class WhatAreYouCompletedEventArgs : CardPaymentsCompletedEventArgs
    {
        internal WhatAreYouCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
}
