using DALVALIA.Licensing;

namespace DALVALIA.Licensing
{
    /// <summary>
    /// Fingerprint of a Machine
    /// </summary>
    public class DALVALIALicenseFingerprint
    {
        #region Constants
        /// <summary>
        /// This salt goes into every hash input. Changing it changes all idents, and fingerprints
        /// stored earlier no longer match.
        /// </summary>
        private const string Salt = "<FINGERPRINT-SALT>";
        #endregion

        /// <summary>
        /// Creates a new Fingerprint which contains all relevant computer finger print IDs
        /// </summary>
        /// <returns></returns>
        public static DALVALIALicenseFingerprint GetFingerprint()
        {
            return new DALVALIALicenseFingerprint(true);
        }

        /// <summary>
        /// copies the values from a fingerprints to another
        /// </summary>
        /// <param name="CopyMe"></param>
        private void copyValues(DALVALIALicenseFingerprint CopyMe)
        {
            // Copies Fingerprint as stored. Callers that need it consistent with the parts call
            // ComputeFingerprint afterwards.
            BiosIdent = CopyMe.BiosIdent;
            BoardIdent = CopyMe.BoardIdent;
            ProcessorIdent = CopyMe.ProcessorIdent;
            Fingerprint = CopyMe.Fingerprint;
        }

        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public DALVALIALicenseFingerprint() { }

        /// <summary>
        /// Secondary Constructor - determines and creates Fingerprint if requested.
        /// </summary>
        /// <param name="_ComputeFingerprint"></param>
        public DALVALIALicenseFingerprint(bool _ComputeFingerprint)
        {
            // Each part gets its own suffix, so equal raw values still give different idents.
            // Empty WMI data still hashes, so machines with no data compare equal.
            BoardIdent = DALVALIALicenseFingerprintHelper.GetSHA512Hash(DALVALIALicenseFingerprintHelper.GetMainboardId() + Salt + "Board");
            BiosIdent = DALVALIALicenseFingerprintHelper.GetSHA512Hash(DALVALIALicenseFingerprintHelper.GetBIOSId() + Salt + "Bios");
            ProcessorIdent = DALVALIALicenseFingerprintHelper.GetSHA512Hash(DALVALIALicenseFingerprintHelper.GetCPUId() + Salt + "Processor");
            //Compute Fingerprint
            if (_ComputeFingerprint) ComputeFingerprint();
        }
        #endregion


        /// <summary>
        /// Computes the complete Machine fingerprint
        /// </summary>
        public void ComputeFingerprint()
        {
            // The order Board, Processor, Bios is part of the hash input, and reordering it
            // changes every fingerprint.
            Fingerprint = DALVALIALicenseFingerprintHelper.GetSHA512Hash(BoardIdent + ProcessorIdent + BiosIdent + Salt + "General");
        }

        #region Properties
        /// <summary>
        /// Board Ident
        /// </summary>
        public string BoardIdent { get; set; }
        /// <summary>
        /// ProzessorIdent
        /// </summary>
        public string ProcessorIdent { get; set; }
        /// <summary>
        /// BIOS Ident
        /// </summary>
        public string BiosIdent { get; set; }
        /// <summary>
        /// Machine Fingerprint
        /// </summary>
        public string Fingerprint { get; set; }
        #endregion

        /// <summary>
        /// string representation of the object.
        /// </summary>
        /// <returns></returns>
        public string ToString()
        {
            // Declared without override, so it runs only on a reference typed as
            // DALVALIALicenseFingerprint, not through object.
            return $"Fingerprint: {Fingerprint}";
        }

        /// <summary>
        /// Equal Check. Requires two of three fingerprints to be Identic.
        /// </summary>
        /// <param name="Another"></param>
        /// <returns></returns>
        public bool Equals(DALVALIALicenseFingerprint Another)
        {
            // Fingerprint itself is not compared. Another must not be null.
            int Match = 0;
            if (this.BoardIdent == Another.BoardIdent) Match += 1;
            if (this.BiosIdent == Another.BiosIdent) Match += 1;
            if (this.ProcessorIdent == Another.ProcessorIdent) Match += 1;
            return (Match >= 2);
        }

        /// <summary>
        /// Identic Check, Requires all three Ids to be idetic.
        /// </summary>
        /// <param name="Another"></param>
        /// <returns></returns>
        public bool Identic(DALVALIALicenseFingerprint Another)
        {
            // All three parts must match, so Identic implies Equals.
            return (
                this.BoardIdent == Another.BoardIdent &&
                this.BiosIdent == Another.BiosIdent &&
                this.ProcessorIdent == Another.ProcessorIdent 
                );
        }
       
        /// <summary>
        /// Saves the fingerprint as a xml into a file.
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public string Save(string FileName = null)
        {
            // Serializes all four public properties. When FileName is given, the same XML is also
            // written to that file.
            return Xml.SerializeObject(this, FileName);
        }

        /// <summary>
        /// Loads the content of another Fingerprint by a given xml string
        /// </summary>
        /// <param name="XmlContent"></param>
        /// <returns></returns>
        public DALVALIALicenseFingerprint LoadFromXmlString(string XmlContent)
        {
            // Malformed XML throws here, because SerializeFromString does not catch.
            DALVALIALicenseFingerprint obj = Xml.SerializeFromString<DALVALIALicenseFingerprint>(XmlContent);
            if (obj != null)
                copyValues(obj as DALVALIALicenseFingerprint);
            // Returns the parsed object, not this instance, though this instance now holds the
            // same values.
            return obj;
        }
        /// <summary>
        /// Loads the content of a fingerprint from an xml file
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public DALVALIALicenseFingerprint LoadFromFile(string FileName)
        {
            // Unlike LoadFromXmlString, read and parse errors give null and leave this instance
            // unchanged.
            DALVALIALicenseFingerprint obj = Xml.SerializeFromFile<DALVALIALicenseFingerprint>(FileName);
            if (obj != null)
                copyValues(obj as DALVALIALicenseFingerprint);
            return obj;
        }
    }
}
