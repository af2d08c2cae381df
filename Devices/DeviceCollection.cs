/*
 * Holds the configured devices and funnels their events into one place. When a device is added,
 * InsertItem subscribes forwarding handlers to the events of each capability interface it
 * implements, and each handler re-raises the event on the collection's matching public event with
 * the device's own sender and arguments. RemoveItem undoes those subscriptions and clears the
 * device's back-reference. Devices are keyed by DeviceId: adding a device whose id is already
 * present replaces that entry in place instead of growing the list. The lookup helpers find
 * devices by id or by implemented type and throw when none fits.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Torrador.DeviceManager.Devices.Exceptions;

namespace Torrador.DeviceManager.Devices
{
    /// <summary>
    /// Only InsertItem and RemoveItem are overridden, so hooking happens on Add and Insert, and
    /// unhooking on Remove and RemoveAt.
    /// </summary>
    public class DeviceCollection: Collection<Device>
    {
        #region "Events"

        /// <summary>
        /// Subscribers use these collection-level events instead of hooking each device. Each is
        /// raised only by its matching private forwarder below, which passes on the device's sender
        /// and event arguments unchanged.
        /// </summary>
        public event BarcodeReceivedHandler OnBarcodeReceived;
        public event BarcodeErrorHandler OnBarcodeError;
        public event SmartcardReceivedHandler OnSmartcardReceived;
        public event SmartcardErrorHandler OnSmartcardError;
        public event PhotoReceivedHandler OnPhotoReceived;
        public event PhotoErrorHandler OnPhotoError;
        public event PhotoCancelledHandler OnPhotoCancelled;
        public event PaymentProcessedHandler OnPaymentProcessed;
        public event PaymentRefusedHandler OnPaymentRefused;
        public event PaymentErrorHandler OnPaymentError;
        public event PaymentCancelledHandler OnPaymentCancelled;
        public event TokenGeneratedHandler OnTokenGenerated;
        public event TokenRefusedHandler OnTokenRefused;
        public event SavePaymentDataHandler OnSavePaymentData;
        public event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        public event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
        public event DocumentScannedHandler OnDocumentScanned;
        public event DocumentScanErrorHandler OnDocumentScanError;
        public event DocumentScanCancelledHandler OnDocumentScanCancelled;
        public event PaymentProgressHandler OnPaymentProgress;
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;

        #endregion

        #region "Callbacks"


        /// <summary>
        /// Raised when an item is added to the device collection
        /// </summary>
        protected override void InsertItem(int index, Device item)
        {
            // A device added again is unhooked first, so its events are forwarded once.
            DetachItem(item);

            // The as-test picks out the interfaces a device implements. A device implementing
            // several, say both IProvidesBarcodes and ISupportsPayment, gets the handlers of each
            // block.
            if (item as IProvidesBarcodes != null)
            {
                ((IProvidesBarcodes)item).OnBarcodeReceived += Collection_OnBarcodeScan;
                ((IProvidesBarcodes)item).OnBarcodeError += Collection_OnBarcodeError;
            }

            if (item as IProvidesSmartcards != null)
            {
                ((IProvidesSmartcards)item).OnSmartcardReceived += Collection_OnSmartcardReceived;
                ((IProvidesSmartcards)item).OnSmartcardError += Collection_OnSmartcardError;
            }

            if (item as IProvidesPhotos != null)
            {
                ((IProvidesPhotos)item).OnPhotoReceived += Collection_OnPhotoReceived;
                ((IProvidesPhotos)item).OnPhotoCancelled += Collection_OnPhotoCancelled;
                ((IProvidesPhotos)item).OnPhotoError += Collection_OnPhotoError;
            }

            // Ten payment events are forwarded, and DetachItem must unsubscribe the same ten, or a
            // removed payment device would keep raising collection events.
            if (item as ISupportsPayment != null)
            {
                ((ISupportsPayment)item).OnPaymentProcessed += Collection_OnPaymentProcessed;
                ((ISupportsPayment)item).OnPaymentRefused += Collection_OnPaymentRefused;
                ((ISupportsPayment)item).OnPaymentError += Collection_OnPaymentError;
                ((ISupportsPayment)item).OnPaymentCancelled += SupportsPayment_OnPaymentCancelled;
                ((ISupportsPayment)item).OnTokenGenerated += SupportsPayment_OnTokenGenerated;
                ((ISupportsPayment)item).OnTokenGeneratedPartially += SupportsPayment_OnTokenGeneratedPartially;
                ((ISupportsPayment)item).OnTokenRefused += SupportsPayment_OnTokenRefused;
                ((ISupportsPayment)item).OnPaymentVoidProcessed += SupportsPayment_OnPaymentVoidProcessed;
                ((ISupportsPayment)item).OnPaymentProgress += SupportsPayment_OnPaymentProgress;
                ((ISupportsPayment)item).OnCustomCommandCallBack += SupportsPayment_OnCustomCommandCallBack;

            }

            // IStoresPaymentData is checked apart from ISupportsPayment, so a device may forward
            // OnSavePaymentData with or without the payment events.
            if (item as IStoresPaymentData != null)
            {
                ((IStoresPaymentData)item).OnSavePaymentData += Collection_OnSavePaymentData;
            }

            if (item as IScansDocument != null)
            {
                ((IScansDocument)item).OnDocumentScanCancelled += Collection_OnDocumentScanCancelled;
                ((IScansDocument)item).OnDocumentScanError += Collection_OnDocumentScanError;
                ((IScansDocument)item).OnDocumentScanned += Collection_OnDocumentScanned;
            }

            // Scans every entry for the new device's DeviceId, and the requested index is used
            // only when no entry matches. Example: with devices of ids 1 and 2 present, adding a
            // different object with id 2 detaches the old id-2 device, puts the new one in its
            // slot and leaves Count at 2.
            var deviceExists = false;
            for (var i = 0; i < Count; i++)
            {
                // The loop does not stop at the first match, so every entry carrying this id is
                // replaced.
                if (this[i].DeviceId == item.DeviceId)
                {
                    // The indexer goes through SetItem, not InsertItem, so the replaced device is
                    // unhooked and the replacement given this collection here.
                    if (this[i] != item)
                    {
                        DetachItem(this[i]);
                        this[i].DeviceCollection = null;
                    }
                    this[i] = item;
                    item.DeviceCollection = this;
                    deviceExists = true;
                }
            }

            // deviceExists stays false only when no entry shares the id; then the device is linked
            // and inserted at the requested index, which Add supplies as Count. A null item throws
            // NullReferenceException on its first DeviceId or DeviceCollection access, either in
            // the loop or below.
            if (!deviceExists)
            {
                item.DeviceCollection = this;

                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// Each forwarder below re-raises one device event on the collection event of the same kind
        /// and keeps the device as sender. When there are no subscribers, the event is dropped.
        /// </summary>
        private void SupportsPayment_OnCustomCommandCallBack(object sender, CustomCommandCallBackEventArgs e)
        {
            if (OnCustomCommandCallBack != null)
            {
                OnCustomCommandCallBack(sender, e);
            }
        }

        private void SupportsPayment_OnPaymentProgress(object sender, PaymentProgressEventArgs e)
        {
            if (OnPaymentProgress != null)
            {
                OnPaymentProgress(sender, e);
            }

        }

        private void SupportsPayment_OnPaymentVoidProcessed(object sender, PaymentVoidProcessedEventArgs e)
        {
            if (OnPaymentVoidProcessed != null)
            {
                OnPaymentVoidProcessed(sender, e);
            }

        }
        private void SupportsPayment_OnTokenGeneratedPartially(object sender, TokenGeneratedPartiallyEventArgs e)
        {
            if (OnTokenGeneratedPartially != null)
            {
                OnTokenGeneratedPartially(sender, e);
            }
        }

        /// <summary>
        /// Raised when an item is removed from the device collection
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // Collection<T>.RemoveAt range-checks the index before this runs, and Remove(item)
            // first looks up the index and never calls here for an absent item.
            Items[index].DeviceCollection = null;
            DetachItem(Items[index]);

            // The back-reference is cleared and the handlers attached on insert are detached
            // first, while Items[index] still refers to the device being removed.
            base.RemoveItem(index);
        }

        /// <summary>
        /// Detaches the handlers InsertItem attaches; a handler that is not attached is ignored.
        /// </summary>
        private void DetachItem(Device item)
        {
            // Every subscription added in InsertItem needs its removal here with the same handler
            // method, because removal matches by method and target. An event added there but left
            // out here keeps forwarding after the device is removed.
            if (item as IProvidesBarcodes != null)
            {
                ((IProvidesBarcodes)item).OnBarcodeReceived -= Collection_OnBarcodeScan;
                ((IProvidesBarcodes)item).OnBarcodeError -= Collection_OnBarcodeError;
            }

            if (item as IProvidesSmartcards != null)
            {
                ((IProvidesSmartcards)item).OnSmartcardReceived -= Collection_OnSmartcardReceived;
                ((IProvidesSmartcards)item).OnSmartcardError -= Collection_OnSmartcardError;
            }

            if (item as IProvidesPhotos != null)
            {
                ((IProvidesPhotos)item).OnPhotoReceived -= Collection_OnPhotoReceived;
                ((IProvidesPhotos)item).OnPhotoCancelled -= Collection_OnPhotoCancelled;
                ((IProvidesPhotos)item).OnPhotoError -= Collection_OnPhotoError;
            }

            if (item as ISupportsPayment != null)
            {
                ((ISupportsPayment)item).OnPaymentProcessed -= Collection_OnPaymentProcessed;
                ((ISupportsPayment)item).OnPaymentRefused -= Collection_OnPaymentRefused;
                ((ISupportsPayment)item).OnPaymentError -= Collection_OnPaymentError;
                ((ISupportsPayment)item).OnPaymentCancelled -= SupportsPayment_OnPaymentCancelled;
                ((ISupportsPayment)item).OnTokenGenerated -= SupportsPayment_OnTokenGenerated;
                ((ISupportsPayment)item).OnTokenGeneratedPartially -= SupportsPayment_OnTokenGeneratedPartially;
                ((ISupportsPayment)item).OnTokenRefused -= SupportsPayment_OnTokenRefused;
                ((ISupportsPayment)item).OnPaymentVoidProcessed -= SupportsPayment_OnPaymentVoidProcessed;
                ((ISupportsPayment)item).OnPaymentProgress -= SupportsPayment_OnPaymentProgress;
                ((ISupportsPayment)item).OnCustomCommandCallBack -= SupportsPayment_OnCustomCommandCallBack;
            }

            if (item as IStoresPaymentData != null)
            {
                ((IStoresPaymentData)item).OnSavePaymentData -= Collection_OnSavePaymentData;
            }

            if (item as IScansDocument != null)
            {
                ((IScansDocument)item).OnDocumentScanCancelled -= Collection_OnDocumentScanCancelled;
                ((IScansDocument)item).OnDocumentScanError -= Collection_OnDocumentScanError;
                ((IScansDocument)item).OnDocumentScanned -= Collection_OnDocumentScanned;
            }
        }
        #endregion
        /// <summary>
        /// Get a device from its device id
        /// </summary>
        /// <param name="deviceId">Id for the device we want to return</param>
        public Device GetDeviceById(int deviceId)
        {
            // Linear scan in list order that returns the first match. The result is null when no
            // device has the id, so callers must check it, unlike FindDeviceOrThrow<T>(int,
            // string), which throws.
            foreach (Device d in this)
            {
                if (d.DeviceId == deviceId)
                {
                    return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Subscribed to each device's OnBarcodeReceived despite its name, and re-raised as the
        /// collection's OnBarcodeReceived.
        /// </summary>
        private void Collection_OnBarcodeScan(object sender, BarcodeReceivedEventArgs e)
        {
            if (OnBarcodeReceived != null)
            {
                OnBarcodeReceived(sender, e);
            }
        }

        private void Collection_OnBarcodeError(object sender, BarcodeErrorEventArgs e)
        {
            if (OnBarcodeError != null)
            {
                OnBarcodeError(sender, e);
            }
        }

        private void Collection_OnSmartcardReceived(object sender, SmartcardReceivedEventArgs e)
        {
            if (OnSmartcardReceived != null)
            {
                OnSmartcardReceived(sender, e);
            }
        }

        private void Collection_OnSmartcardError(object sender, SmartcardErrorEventArgs e)
        {
            if (OnSmartcardError != null)
            {
                OnSmartcardError(sender, e);
            }
        }

        private void Collection_OnPhotoReceived(object sender, PhotoReceivedEventArgs e)
        {
            if (OnPhotoReceived != null)
            {
                OnPhotoReceived(sender, e);
            }
        }

        private void Collection_OnPhotoError(object sender, PhotoErrorEventArgs e)
        {
            if (OnPhotoError != null)
            {
                OnPhotoError(sender, e);
            }
        }

        private void Collection_OnPhotoCancelled(object sender, PhotoCancelledEventArgs e)
        {
            if (OnPhotoCancelled != null)
            {
                OnPhotoCancelled(sender, e);
            }
        }

        private void Collection_OnPaymentProcessed(object sender, PaymentProcessedEventArgs e)
        {
            if (OnPaymentProcessed != null)
            {
                OnPaymentProcessed(sender, e);
            }
        }

        private void Collection_OnPaymentRefused(object sender, PaymentRefusedEventArgs e)
        {
            if (OnPaymentRefused != null)
            {
                OnPaymentRefused(sender, e);
            }
        }

        private void Collection_OnPaymentError(object sender, PaymentErrorEventArgs e)
        {
            if (OnPaymentError != null)
            {
                OnPaymentError(sender, e);
            }
        }

        private void SupportsPayment_OnPaymentCancelled(object sender, PaymentCancelledEventArgs e)
        {
            if (OnPaymentCancelled != null)
            {
                OnPaymentCancelled(sender, e);
            }
        }

        private void SupportsPayment_OnTokenGenerated(object sender, TokenGeneratedEventArgs e)
        {
            if (OnTokenGenerated != null)
            {
                OnTokenGenerated(sender, e);
            }
        }

        private void SupportsPayment_OnTokenRefused(object sender, TokenRefusedEventArgs e)
        {
            if (OnTokenRefused != null)
            {
                OnTokenRefused(sender, e);
            }
        }

        private void Collection_OnSavePaymentData(object sender, SavePaymentDataEventArgs e)
        {
            if (OnSavePaymentData != null)
            {
                OnSavePaymentData(sender, e);
            }
        }

        private void Collection_OnDocumentScanError(object sender, DocumentScanErrorEventArgs e)
        {
            if (OnDocumentScanError != null)
                OnDocumentScanError(sender, e);
        }

        private void Collection_OnDocumentScanCancelled(object sender, DocumentScanCancelledEventArgs e)
        {
            if (OnDocumentScanCancelled != null)
                OnDocumentScanCancelled(sender, e);
        }

        private void Collection_OnDocumentScanned(object sender, DocumentScannedEventArgs e)
        {
            if (OnDocumentScanned != null)
                OnDocumentScanned(sender, e);
        }

        /// <summary>
        /// Returns the DeviceId, not the device, of the first entry in list order that is a T. With
        /// a BarTender of id 5 added first, FindDeviceOrThrow&lt;IStickyLabelPrinter&gt;(message)
        /// returns 5. When nothing matches, the caller's message becomes the
        /// NoDeviceFoundForThisOperationException text.
        /// </summary>
        public int FindDeviceOrThrow<T>(string message)
        {
            var result = this.FirstOrDefault(d => d is T);
            if (result == null)
                throw new NoDeviceFoundForThisOperationException(message);
            return result.DeviceId;
        }

        /// <summary>
        /// This method throws an error if device not found or doesn't support the given T (interface)
        /// </summary>
        /// <typeparam name="T">The interface</typeparam>
        /// <param name="deviceId">The device id</param>
        /// <param name="message">The exception message, typically something like Operation X is not supported by the device</param>
        /// <returns>Returns device if exists</returns>
        /// <exception cref="NoDeviceFoundForThisOperationException">Thrown when device is not found</exception>
        /// <exception cref="DeviceDoesNotSupportOperationException">Thrown when device is found but doesn't support operation</exception>
        public Device FindDeviceOrThrow<T>(int deviceId, string message)
        {
            var result = GetDeviceById(deviceId);
            // The caller's message is not used here; the exception text names the missing id
            // instead, for example "Device with id 9 does not exist".
            if (result == null)
                throw new NoDeviceFoundForThisOperationException($"Device with id {deviceId} does not exist");
            if (!(result is T))
                throw new DeviceDoesNotSupportOperationException(message);
            return result;
        }

        /// <summary>
        /// Returns true if there's a device exposing a given by T interface/abstract/class
        /// </summary>
        /// <typeparam name="T">The type</typeparam>
        /// <returns>True if exists. False otherwise</returns>
        public bool DeviceExists<T>()
        {
            // Uses the same type test as FindDeviceOrThrow<T>(string), so while the collection is
            // unchanged, a true result here means that call will not throw.
            var result = this.FirstOrDefault(d => d is T);
            return result != null;
        }
    }
}
