/*
 * Exposes a settable counter with digit count, start, maximum and duplex flag.
 */
namespace DocumentCapture {
	public interface ICounterSource {
		int Counter { get; set; }
		int NumberOfDigit { get; }
		int StartNumber { get; }
		int Max { get; }
		bool IsDuplex { get; }
	}
}
