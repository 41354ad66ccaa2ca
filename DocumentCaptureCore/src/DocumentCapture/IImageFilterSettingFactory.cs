namespace DocumentCapture
{
	/// <summary>
	/// Defines a set of features that an image filter setting factory should have.
	/// </summary>
	public interface IImageFilterSettingFactory
	{
		/// <summary>
		/// Creates a new default <see cref="IImageFilterSetting"/> instance.
		/// </summary>
		IImageFilterSetting CreateFilterSetting();
	}
}
