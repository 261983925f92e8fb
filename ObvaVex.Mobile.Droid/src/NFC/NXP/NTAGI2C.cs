/*
 * Wraps Android's MifareUltralight handle for NXP NTAG chips. Get opens a separate probe handle,
 * sends a one-byte command, and parses the reply as an NTAGVersion. Only listed products produce a
 * wrapper, which records the product and SRAM sector from that probe. The wrapper then forwards
 * tag, JNI peer members, timeout and transceive to its own inner MifareUltralight, and resets the
 * base class's CurrentSector whenever it connects or closes.
 */
using System.Threading.Tasks;
using Android.Nfc;
using Android.Nfc.Tech;
using Java.Lang;
using Java.IO;
using ObvaVex.Mobile.NFC.Contracts;

namespace ObvaVex.Mobile.NFC.NXP
{
    public class NTAGI2C : BaseNTAGI2C, ITagTechnology
    {
        /// <summary>
        /// Gets the mifare ultralight.
        /// </summary>
        /// <value>The mifare ultralight.</value>
        public MifareUltralight _this { get; set; }

        #region Initialization

        public static async Task<NTAGI2C> Get(object tag)
        {
            // The probe handle is closed before the wrapper is built, and the constructor opens a
            // fresh one. The timeout, in milliseconds, is short so an unresponsive tag fails the
            // probe quickly.
            var nfca = MifareUltralight.Get(tag as Tag);
            nfca.Timeout = 20;
            try {

                nfca.Connect();

                var ret = new NTAGVersion(await nfca.TransceiveAsync(new byte[] { 0x60 })).Product;

                nfca.Close();

                // Product is NXP and NTAG 215, 216 or 213F
                if (ret == NTAGProduct.NTAG_213F ||
                    ret == NTAGProduct.NTAG_215 ||
                    ret == NTAGProduct.NTAG_216 ||
                    ret == NTAGProduct.NTAG_213F ||
                    ret == NTAGProduct.NTAG_I2C_16K_EXTERNAL_FREQUENCY ||
                    ret == NTAGProduct.NTAG_I2C_1K_EXTERNAL_FREQUENCY ||
                    ret == NTAGProduct.NTAG_I2C_16K_INTERNAL_FREQUENCY ||
                    ret == NTAGProduct.NTAG_I2C_1K_INTERNAL_FREQUENCY) {
                    var ntag = new NTAGI2C(tag as Tag) {
                        Product = ret,
                        SRAMSector = (byte)(ret == NTAGProduct.NTAG_I2C_16K_INTERNAL_FREQUENCY ? 1 : 0)
                    };

                    return ntag;
                }
            } catch (System.Exception ex) {
                // A failure to connect, transceive or parse closes the probe and yields null.
                nfca.Close();
            }

            return null;
          }

        #endregion

        #region Declaration Section

        /// <summary>
        /// Instances are only created through Get, which sets Product and SRAMSector after
        /// construction.
        /// </summary>
        protected NTAGI2C(Tag tag)
        {
            _this = MifareUltralight.Get(tag);
            _this.Timeout = 20;
        }

        #endregion

        #region Implemented Interfaces

        #region IJavaObject

        public bool IsConnected
        {
            get
            {
                // After Dispose clears the inner handle, this reports false instead of throwing.
                if (_this is null)
                {
                    return false;
                }

                return _this.IsConnected;
            }
        }

        #endregion

        #region ITagTechnology

        public Tag Tag
        {
            get { return _this.Tag; }
        }

        #endregion

        #region IIdentityHashCodeProvider

        public nint Handle
        {
            get { return _this.Handle; }
        }

        public int JniIdentityHashCode
        {
            get { return _this.JniIdentityHashCode; }
        }

        public Java.Interop.JniObjectReference PeerReference
        {
            get { return _this.PeerReference; }
        }

        public Java.Interop.JniPeerMembers JniPeerMembers
        {
            get { return _this.JniPeerMembers; }
        }

        public Java.Interop.JniManagedPeerStates JniManagedPeerState
        {
            get { return _this.JniManagedPeerState; }
        }

        #endregion

        #region IBasicTagTechnology

        /// <summary>
        /// Timeout is not stored here; reads and writes go straight to the inner handle.
        /// </summary>
        public override int Timeout
        {
            get { return _this.Timeout; }
            set { _this.Timeout = value; }
        }

        public override int MaxTransceiveLength
        {
            get { return _this.MaxTransceiveLength; }
        }

        #endregion

        #endregion

        #region IJavaObject

        public void Close()
        {
            _this.Close();

            // CurrentSector, held in the base class, is cleared on both close and connect, so
            // sector state never outlives a connection.
            CurrentSector = 0x00;
        }

        #endregion

        #region ITagTechnology

        public void Connect()
        {
            _this.Connect();

            CurrentSector = 0x00;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            _this?.Dispose();
            // Nulling the handle is what makes IsConnected return false afterwards.
            _this = null;
        }

        #endregion

        #region IIdentityHashCodeProvider

        /// <summary>
        /// These JNI peer calls are passed to the inner handle, so the wrapper presents the inner
        /// object's Java identity.
        /// </summary>
        public void SetJniIdentityHashCode(int value)
        {
            ((Java.Interop.IJavaPeerable)_this).SetJniIdentityHashCode(value);
        }

        public void SetPeerReference(Java.Interop.JniObjectReference reference)
        {
            ((Java.Interop.IJavaPeerable)_this).SetPeerReference(reference);
        }

        public void SetJniManagedPeerState(Java.Interop.JniManagedPeerStates value)
        {
            ((Java.Interop.IJavaPeerable)_this).SetJniManagedPeerState(value);
        }

        public void UnregisterFromRuntime()
        {
            ((Java.Interop.IJavaPeerable)_this).UnregisterFromRuntime();
        }

        public void DisposeUnlessReferenced()
        {
            ((Java.Interop.IJavaPeerable)_this).DisposeUnlessReferenced();
        }

        public void Disposed()
        {
            ((Java.Interop.IJavaPeerable)_this).Disposed();
        }

        public void Finalized()
        {
            ((Java.Interop.IJavaPeerable)_this).Finalized();
        }

        #endregion

        #region IBasicTagTechnology

        public override Task<byte[]> Transceive(byte[] data)
        {
            // The base class's transceive goes directly to the inner handle's asynchronous
            // transceive.
            return _this.TransceiveAsync(data);
        }

        #endregion
    }
}
