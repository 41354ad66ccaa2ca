namespace DocumentCapture
{
    /// <summary>
    /// How pages are laid out on the canvas.
    /// </summary>
    internal enum PageViewStyle
    {
        SinglePageContinuous,
        SinglePage,
        TwoUp,
        TwoUpContinuous,
        VerticalTwoUp,
        FourUp
    }
}
