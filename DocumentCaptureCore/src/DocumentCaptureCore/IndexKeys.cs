/*
 * Names the string keys under which per-page metadata is stored in an image database, as Utility
 * does when it fills page properties, and picks which of them make up the basic or the premium key
 * list. Simple keys are the property name itself. The rest join a scope (Folder, File or User), a
 * GUID, a two-digit zero-based slot and a Text or SymbolType suffix with dots, so FileBarcode1
 * ends in ".00.Text". GetKeys is the only method: it yields a fixed, ordered subset of the
 * constants, larger when premium mode is on.
 */
namespace DocumentCaptureCore
{
	using System.Collections.Generic;

	public static class IndexKeys
	{
		/// <summary>
		/// Utility writes the bit depth here as invariant text: "8" for 8-bit grayscale, "1" for
		/// 1-bit indexed, and "24" for any other pixel format.
		/// </summary>
		public const string BitDepth = "BitDepth";
		public const string TotalScanPageCount = "TotalScanPageCount";
		public const string JobName = "JobName";
		public const string JobStarted = "JobStarted";
		public const string JobEnded = "JobEnded";
		public const string ImageWidth = "ImageWidth";
		public const string ImageHeight = "ImageHeight";
		/// <summary>
		/// Utility writes width, height and resolution as invariant integer text, and only when the
		/// page has no value yet; resolution is the horizontal one rounded, so 299.6 becomes "300".
		/// </summary>
		public const string ImageResolution = "ImageResolution";
		public const string Driver = "Driver";
		public const string FileName = "FileName";
		public const string IsDeleted = "IsDeleted";
		public const string IsSeparator = "IsSeparator";
		public const string FilePath = "FilePath";
		public const string FileCreationDate = "FileCreationDate";
		public const string FileSize = "FileSize";
		/// <summary>
		/// Utility fills these two from the Environment values of the process running the code, not
		/// from the device.
		/// </summary>
		public const string UserName = "UserName";
		public const string MachineName = "MachineName";

		//Barcode
		public const string SeparationBarcode1 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text";
		/// <summary>
		/// SeparationBarcode1 to 4 map to slots 00 to 03: constant N carries slot N-1, so
		/// SeparationBarcode2 ends in ".01.Text".
		/// </summary>
		public const string SeparationBarcode2 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text";
		public const string SeparationBarcode3 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text";
		public const string SeparationBarcode4 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text";

		/// <summary>
		/// Each SymbolType key shares the GUID and slot of the Text key with the same number,
		/// pairing that barcode's text with its type entry.
		/// </summary>
		public const string SeparationBarcodeType1 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType";
		public const string SeparationBarcodeType2 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType";
		public const string SeparationBarcodeType3 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType";
		public const string SeparationBarcodeType4 = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType";

		//OCR
		public const string SeparationOcr1 = "Folder.6116993a-66de-4244-b8c1-4613495f19a4.00.Text";
		//Separation Form
		public const string SeparationForm1 = "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text";

		/// <summary>
		/// File-scoped twins of the Folder keys above, with the same GUID, slot and suffix; only
		/// the leading "File." differs, so the two sets never collide.
		/// </summary>
		public const string FileBarcode1 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text";
		public const string FileBarcode2 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text";
		public const string FileBarcode3 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text";
		public const string FileBarcode4 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text";

		public const string FileBarcodeType1 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType";
		public const string FileBarcodeType2 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType";
		public const string FileBarcodeType3 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType";
		public const string FileBarcodeType4 = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType";

		/// <summary>
		/// Only slot 00 exists for the File OCR and form keys, matching the single Folder OCR and
		/// form slot.
		/// </summary>
		public const string FileOcr1 = "File.6116993a-66de-4244-b8c1-4613495f19a4.00.Text";
		public const string FileForm1 = "File.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text";
	
		// Destination.
		public const string DestinationType = "DestinationType";		// Type of the target Destination Action
		public const string DestinationName = "DestinationName";		// Folder Path, URI, etc. Whatever identifies the destination

        /// <summary>
        /// Utility.UpdateLastPageNumber reads this key on every page as a string, takes the highest
        /// value, then numbers the unset pages above it in order. Example: LastPageNumber 2 and
        /// pages holding "3", none, "5", none give "6" and "7" to the empty pages and leave
        /// LastPageNumber at 7.
        /// </summary>
        public const string ScanPageNumber = "ScanPageNumber";
		public const string TotalDocumentPageCount = "TotalDocumentPageCount";
		public const string DocumentPageNumber = "DocumentPageNumber";
		public const string IpAddress = "IpAddress";
		public const string JobRequestInterface = "JobRequestInterface";

		/// <summary>
		/// The keys from here through UserBarcode carry no two-digit slot, and the two Sub keys put
		/// "1." between scope and GUID, so none of them equals any slotted key in this class.
		/// </summary>
		public const string SeparationBarcodeSub = "Folder.1.da96a910-7429-4af0-abaa-60c76a7b99e0.Text";
		public const string SeparationOcrSub = "Folder.1.6116993a-66de-4244-b8c1-4613495f19a4.Text";
		public const string SeparationBarcode = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.Text";
		public const string SeparationOcr = "Folder.6116993a-66de-4244-b8c1-4613495f19a4.Text";
		public const string SeparationForm = "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.Text";
		public const string FileBarcode = "File.da96a910-7429-4af0-abaa-60c76a7b99e0.Text";
		public const string FileOcr = "File.6116993a-66de-4244-b8c1-4613495f19a4.Text";
		public const string FileForm = "File.ff7236fb-7773-4947-9877-aa3f6df09397.Text";
		public const string UserBarcode = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.Text";
		/// <summary>
		/// UserOCR holds the same string as UserOcr1, so both names address one property;
		/// UserBarcode above has no slot and matches none of the numbered UserBarcode keys.
		/// </summary>
		public const string UserOCR = "User.6116993a-66de-4244-b8c1-4613495f19a4.00.Text";

		/// <summary>
		/// The User barcode and OCR groups each have ten slots, 00 to 09, with constant N again
		/// carrying slot N-1.
		/// </summary>
		public const string UserBarcode1 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text";
		public const string UserBarcode2 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text";
		public const string UserBarcode3 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text";
		public const string UserBarcode4 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text";
		public const string UserBarcode5 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.04.Text";
		public const string UserBarcode6 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.05.Text";
		public const string UserBarcode7 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.06.Text";
		public const string UserBarcode8 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.07.Text";
		public const string UserBarcode9 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.08.Text";
		public const string UserBarcode10 = "User.da96a910-7429-4af0-abaa-60c76a7b99e0.09.Text";

		public const string UserOcr1 = "User.6116993a-66de-4244-b8c1-4613495f19a4.00.Text";
		public const string UserOcr2 = "User.6116993a-66de-4244-b8c1-4613495f19a4.01.Text";
		public const string UserOcr3 = "User.6116993a-66de-4244-b8c1-4613495f19a4.02.Text";
		public const string UserOcr4 = "User.6116993a-66de-4244-b8c1-4613495f19a4.03.Text";
		public const string UserOcr5 = "User.6116993a-66de-4244-b8c1-4613495f19a4.04.Text";
		public const string UserOcr6 = "User.6116993a-66de-4244-b8c1-4613495f19a4.05.Text";
		public const string UserOcr7 = "User.6116993a-66de-4244-b8c1-4613495f19a4.06.Text";
		public const string UserOcr8 = "User.6116993a-66de-4244-b8c1-4613495f19a4.07.Text";
		public const string UserOcr9 = "User.6116993a-66de-4244-b8c1-4613495f19a4.08.Text";
		public const string UserOcr10 = "User.6116993a-66de-4244-b8c1-4613495f19a4.09.Text";

		/// <summary>
		/// The passport and TD1Doc groups have twenty slots each; slots past 09 keep two digits, so
		/// UserPassport11 ends in ".10.Text".
		/// </summary>
		public const string UserPassport1 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.00.Text";
		public const string UserPassport2 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.01.Text";
		public const string UserPassport3 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.02.Text";
		public const string UserPassport4 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.03.Text";
		public const string UserPassport5 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.04.Text";
		public const string UserPassport6 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.05.Text";
		public const string UserPassport7 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.06.Text";
		public const string UserPassport8 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.07.Text";
		public const string UserPassport9 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.08.Text";
		public const string UserPassport10 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.09.Text";
		public const string UserPassport11 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.10.Text";
		public const string UserPassport12 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.11.Text";
		public const string UserPassport13 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.12.Text";
		public const string UserPassport14 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.13.Text";
		public const string UserPassport15 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.14.Text";
		public const string UserPassport16 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.15.Text";
		public const string UserPassport17 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.16.Text";
		public const string UserPassport18 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.17.Text";
		public const string UserPassport19 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.18.Text";
		public const string UserPassport20 = "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.19.Text";

		public const string UserTD1Doc1 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.00.Text";
		public const string UserTD1Doc2 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.01.Text";
		public const string UserTD1Doc3 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.02.Text";
		public const string UserTD1Doc4 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.03.Text";
		public const string UserTD1Doc5 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.04.Text";
		public const string UserTD1Doc6 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.05.Text";
		public const string UserTD1Doc7 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.06.Text";
		public const string UserTD1Doc8 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.07.Text";
		public const string UserTD1Doc9 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.08.Text";
		public const string UserTD1Doc10 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.09.Text";
		public const string UserTD1Doc11 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.10.Text";
		public const string UserTD1Doc12 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.11.Text";
		public const string UserTD1Doc13 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.12.Text";
		public const string UserTD1Doc14 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.13.Text";
		public const string UserTD1Doc15 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.14.Text";
		public const string UserTD1Doc16 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.15.Text";
		public const string UserTD1Doc17 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.16.Text";
		public const string UserTD1Doc18 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.17.Text";
		public const string UserTD1Doc19 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.18.Text";
		public const string UserTD1Doc20 = "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.19.Text";

        /// <summary>
        /// Yields 15 keys when isPremiumMode is false and 44 when true. Premium keys are
        /// interleaved, not appended, so basic keys change position: ScanPageNumber is first in
        /// basic mode but fourth in premium. The body runs anew on each enumeration and nothing is
        /// cached. No User, unslotted or Sub key is ever yielded.
        /// </summary>
        public static IEnumerable<string> GetKeys(bool isPremiumMode)
		{
			if (isPremiumMode) {
				yield return JobName;
				yield return JobStarted;
				yield return JobEnded;
			}

			yield return ScanPageNumber;

			if (isPremiumMode) {
				yield return DocumentPageNumber;
				yield return TotalDocumentPageCount;
				yield return TotalScanPageCount;
				yield return ImageWidth;
				yield return ImageHeight;
				yield return ImageResolution;
				yield return BitDepth;
				yield return FileName;
			}

			// FilePath and FileCreationDate are in both lists; FileSize only in premium.
			yield return FilePath;
			yield return FileCreationDate;
			if (isPremiumMode) {
				yield return FileSize;
			}
			yield return IsDeleted;
			yield return IsSeparator;
			// All four barcode text slots are yielded in both modes, and their SymbolType partners
			// follow only in premium.
			yield return FileBarcode1;
			yield return FileBarcode2;
			yield return FileBarcode3;
			yield return FileBarcode4;
			if (isPremiumMode) {
				yield return FileBarcodeType1;
				yield return FileBarcodeType2;
				yield return FileBarcodeType3;
				yield return FileBarcodeType4;
			}
			// OCR slot 00 is basic, while the form key after it is premium only.
			yield return FileOcr1;
			if (isPremiumMode) {
				yield return FileForm1;
			}
			// The Folder-scoped block repeats the File block's pattern: four text slots, premium
			// types, OCR slot 00, then the premium form key.
			yield return SeparationBarcode1;
			yield return SeparationBarcode2;
			yield return SeparationBarcode3;
			yield return SeparationBarcode4;
			if (isPremiumMode) {
				yield return SeparationBarcodeType1;
				yield return SeparationBarcodeType2;
				yield return SeparationBarcodeType3;
				yield return SeparationBarcodeType4;
			}
			yield return SeparationOcr1;
			// Everything from the Folder form key on is premium only, so the basic list ends at
			// SeparationOcr1.
			if (isPremiumMode) {
				yield return SeparationForm1;
				yield return DestinationType;
				yield return DestinationName;
				yield return UserName;
				yield return MachineName;
				yield return Driver;
				yield return IpAddress;
				yield return JobRequestInterface;
			}
		}
	}
}
