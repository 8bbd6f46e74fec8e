/*
 * Loads license records stored as JSON in certificates of the current user's personal store, and
 * checks them. The constructor picks certificates whose subject common name equals the given
 * company name and parses each one into a ProductData in Licenses. A license counts as valid when
 * at least one was found. HasAttribute and RequireAttribute test those licenses for an attribute
 * id. VerifyProducts must be called separately: it compares the clock with an online time service
 * and can start a daily activation-key check with the license server. Every failure goes through
 * OnFailure, which raises VerificationFailed and records the reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ObtaVio.Licensing
{
    /// <summary>
    /// Holds the two company names known here; the value passed to the LicenseManager constructor
    /// becomes the subject common name that GetCertificates searches for.
    /// </summary>
    public static class CompanyNames
    {
        public static readonly string ObtaVio = "ObtaVio";
        public static readonly string SolneLio = "SolneLio";
    }

    public partial class LicenseManager
    {
        /// <summary>
        /// Numeric arguments for the crypt32 calls below; they must keep the values the Windows
        /// CryptoAPI defines for them.
        /// </summary>
        private static readonly Int32 CERT_FIND_SUBJECT_NAME = 0x00020007;
        private static readonly Int32 CERT_STORE_PROV_SYSTEM = 10;
        private static readonly Int32 CERT_SYSTEM_STORE_CURRENT_USER = 0x10000;
        private static readonly Int32 X509_ASN_ENCODING = 1;
        private static readonly Int32 CERT_X500_NAME_STR = 3;

        [DllImport("crypt32.dll")]
        private static extern IntPtr CertOpenStore(

            IntPtr storeProvider,
            Int32 encodingType,
            IntPtr ignored,
            Int32 flags,
            IntPtr parameters);

        [DllImport("crypt32.dll")]
        private static extern Boolean CertCloseStore(IntPtr storeHandle, Int32 flags);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertEnumCertificatesInStore(

            IntPtr storeHandle,
            IntPtr prevCertHandle);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertFindCertificateInStore(

            IntPtr storeHandle,
            Int32 encodingType,
            Int32 findFlags,
            Int32 findType,
            IntPtr findParams,
            IntPtr previousContext);

        /// <summary>
        /// Mirrors the native name blob as a byte count followed by a pointer; sequential layout
        /// keeps that field order when it is copied to unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_NAME_BLOB
        {
            public Int32 size;
            public IntPtr data;
        }

        /// <summary>
        /// Turns an X.500 string such as "CN=ObtaVio" into its encoded bytes; it is called once
        /// with a null buffer to learn the size and again to fill the buffer.
        /// </summary>
        [DllImport("crypt32.dll")]
        private static extern Boolean CertStrToName(
            Int32 encodingType,
            String subject,
            Int32 stringType,
            IntPtr reserved,
            IntPtr pbEncoded,
            out IntPtr pcbEncoded,
            out String error);

        [DllImport("crypt32.dll")]
        private static extern Boolean CertGetCertificateContextProperty(

            IntPtr context,
            Int32 propId,
            IntPtr pvData,
            out IntPtr dataSize);

        /// <summary>
        /// Reads one certificate property in two calls: the first, with a null buffer, only reports
        /// the byte count, and the second fills a buffer of that size. The bytes are decoded as
        /// ASCII, so any byte above 127 becomes '?', and the text goes to the JSON parser
        /// unchanged.
        /// </summary>
        private static String GetData(IntPtr certificateContext)
        {
            IntPtr size;
            if (!CertGetCertificateContextProperty(certificateContext, 21, IntPtr.Zero, out size))
            {
                Console.WriteLine("Error getting data size");
                // Either failure writes to the console and throws a plain Exception, which
                // propagates through GetCertificates out of the constructor.
                throw new Exception();
            }

            IntPtr data = Marshal.AllocHGlobal(size.ToInt32());

            if (!CertGetCertificateContextProperty(certificateContext, 21, data, out size))
            {
                Console.WriteLine("Error getting data");
                throw new Exception();
            }

            // size comes from the second call, so the array takes the length actually written.
            byte[] dataBytes = new byte[size.ToInt32()];
            Marshal.Copy(data, dataBytes, 0, dataBytes.Length);
            Marshal.FreeHGlobal(data);
            return Encoding.ASCII.GetString(dataBytes);
        }

        /// <summary>
        /// Fills Licenses from every certificate in the current user's "MY" store whose subject is
        /// "CN=" + CompanyName; each one's data is a ProductDataContainer in JSON.
        /// </summary>
        private void GetCertificates()
        {
            // Replaced rather than appended to, so each call starts from an empty list.
            Licenses = new List<ProductData>();

            IntPtr storeName = Marshal.StringToHGlobalUni("MY");
            IntPtr store = CertOpenStore(new IntPtr(CERT_STORE_PROV_SYSTEM), 0, IntPtr.Zero, CERT_SYSTEM_STORE_CURRENT_USER, storeName);
            Marshal.FreeHGlobal(storeName);

            // Built from CompanyName, so that property has to be set before this runs; the
            // constructor sets it first.
            String subject = "CN=" + CompanyName;
            IntPtr size;
            String error;
            CertStrToName(X509_ASN_ENCODING, subject, CERT_X500_NAME_STR, IntPtr.Zero, IntPtr.Zero, out size, out error);
            IntPtr encoded = Marshal.AllocHGlobal(size.ToInt32());
            CertStrToName(X509_ASN_ENCODING, subject, CERT_X500_NAME_STR, IntPtr.Zero, encoded, out size, out error);

            // The blob points at encoded, so encoded must stay allocated until the search loop
            // ends; both are freed only afterwards.
            IntPtr blob = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CERT_NAME_BLOB)));
            Marshal.StructureToPtr(new CERT_NAME_BLOB { size = size.ToInt32(), data = encoded }, blob, false);

            IntPtr context = IntPtr.Zero;
            // Passing the previous context back continues the search after it, and a zero result
            // ends the loop. Each matching certificate adds one entry, so two certificates with
            // the same payload give two licenses.
            while ((context = CertFindCertificateInStore(store, X509_ASN_ENCODING, 0, CERT_FIND_SUBJECT_NAME, blob, context)) != IntPtr.Zero)
            {
                Licenses.Add(JsonConvert.DeserializeObject<ProductDataContainer>(GetData(context)).data);
            }

            Marshal.FreeHGlobal(blob);
            Marshal.FreeHGlobal(encoded);
            CertCloseStore(store, 0);
        }

        public event EventHandler<String> VerificationFailed;

        /// <summary>
        /// Set true by the constructor when at least one license certificate was found, and set
        /// false by OnFailure.
        /// </summary>
        public bool IsValidLicense { get; private set; }

        public String VerificationMessage { get; private set; }

        public String CompanyName {get;set;}

        public List<ProductData> Licenses { get; set; }

        private System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient();

        private System.Threading.Timer periodicTimer;

        /// <summary>
        /// Reads the certificate store synchronously, so construction throws if a certificate's
        /// data can't be read or parsed. No time or server check runs here.
        /// </summary>
        public LicenseManager(string companyName)
        {
            this.CompanyName = companyName;
            GetCertificates();
            IsValidLicense = Licenses.Count > 0;
            VerificationMessage = "";
            Client.BaseAddress = new Uri("https://licsys.obtavio.com/licsrv");
        }

        /// <summary>
        /// Matches by AttributeId only, over every loaded license; returns true at the first
        /// license listing the id and false when Licenses is empty.
        /// </summary>
        public bool HasAttribute(LicenseAttribute attribute) {
            foreach (var license in Licenses)
            {
                if(license.Attributes.Any(a => a == attribute.AttributeId)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Doesn't throw: a missing attribute only goes through OnFailure, raising
        /// VerificationFailed and clearing IsValidLicense.
        /// </summary>
        public void RequireAttribute(LicenseAttribute attribute) {
            if(!HasAttribute(attribute)) {
                OnFailure("Could not find any liceses with the requested attribute");
            }
        }

        public void VerifyProducts()
        {
            var shouldCheckTime = Licenses.Any(l => l.ShouldCheckTime);

            if (shouldCheckTime)
            {
                // Starts true so that when a TimeCheckException is caught only the connection
                // message is reported, not the time-change one as well.
                var isValid = true;

                try
                {
                    var checker = new Utils.TimeChecker();

                    isValid = checker.IsTimeValid();
                }
                catch (Utils.TimeCheckException)
                {
                    OnFailure("Could not connect to time server. Please make sure you have an active internet connection");
                }

                if (!isValid)
                {
                    OnFailure("The system's time has been changed. Please make sure the computer's time is correct");
                }
            }

            var shouldCheckPeriodically = Licenses.Any(license => license.ShouldCheckPeriodically);

            if (shouldCheckPeriodically)
            {

                // The period is 1000 ms times 86,400 seconds, 86,400,000 ms or one day. The zero
                // due time runs the first check at once on a thread-pool thread. Keeping the timer
                // in a field keeps it referenced.
                periodicTimer = new System.Threading.Timer(PeriodicCheck, null, 0 /*initial delay*/, 1000 /*1 second*/ * DaysInSeconds /*days*/);
            }
        }

        private static readonly int DaysInSeconds = 24 * 60 * 60;

        /// <summary>
        /// Asks the license server about each license's activation key in turn, blocking on every
        /// request. Each failing license calls OnFailure on its own, so several failures raise
        /// VerificationFailed several times and leave the last reason in VerificationMessage.
        /// </summary>
        private void PeriodicCheck(Object state)
        {
            foreach (var product in Licenses)
            {
                try
                {
                    // The leading slash makes this path absolute, so it replaces the path of
                    // Client.BaseAddress instead of being appended to it.
                    var result = Client.GetAsync($"/licsrv/Verify/{product.ActivationKey}");
                    result.Wait();

                    if (!result.Result.IsSuccessStatusCode)
                    {
                        OnFailure("Product is no longer available");
                    }
                }
                catch (System.Net.Http.HttpRequestException)
                {
                    OnFailure("Could not connect to license server");
                }
                catch (AggregateException e) when (e.InnerException is System.Net.Http.HttpRequestException)
                {
                    OnFailure("Could not connect to license server");
                }
            }
        }

        /// <summary>
        /// The event is raised before the state changes, so handlers still see the previous
        /// IsValidLicense and VerificationMessage; the sender is null. When called from
        /// PeriodicCheck this runs on the timer's thread.
        /// </summary>
        private void OnFailure(String reason)
        {
            VerificationFailed?.Invoke(null, reason);

            IsValidLicense = false;
            VerificationMessage = reason;
        }
    }
}
