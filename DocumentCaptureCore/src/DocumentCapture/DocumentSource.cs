namespace DocumentCapture {
    // Specifies the acquisition type
	public enum DocumentSource {
		/// <summary>
		/// Values are explicit and non-contiguous, so keep numbers fixed when adding members.
		/// </summary>
		Auto = 0,
		Flatbed = 1,
		ADF = 2,
		DuplexADF = 3,
        ADF_Single_Carrier_Sheet = 4,
        ADF_Stiching = 5,
        ADF_Duplex_Carrier_Sheet = 6,
        Auto_Duplex = 10,
        // the feeder names other drivers give their one-sided / two-sided ADF (SimpleScanControl switches between them)
        Feeder = 20,
        DuplexFeeder = 21,
        OneSidedAutomaticDocumentFeeder = 22,
        AutomaticDocumentDuplexFeeder = 23,
        ADFFront = 24,
        ADFFrontAndBack = 25,
        // the document feeder with the paper sensor (StartWindow's job start picks it for two models)
        ADFUsingSensor = 26,
    }	

}
