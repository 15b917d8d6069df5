namespace SDKSamples.ImageSample
{
    /// <summary>
    /// Defines values for the {0xa001} "Color Representation" tag.
    /// http://www.exif.org/Exif2-2.PDF
    /// </summary>
    public enum ColorRepresentation
    {
        /// <summary>
        /// Both values are pinned explicitly, sRGB 0 and Uncalibrated 1.
        /// </summary>
        sRGB = 0,
        Uncalibrated = 1
    }

    /// <summary>
    /// Defines values for the {0xa402} "Exposure Mode" tag.
    /// http://www.exif.org/Exif2-2.PDF
    /// </summary>
    public enum ExposureMode
    {
        /// <summary>
        /// Only Manual is pinned to 0; the rest count up from it, so LandscapeMode is 7 and Unknown
        /// is 8.
        /// </summary>
        Manual = 0,
        NormalProgram,
        AperturePriority,
        ShutterPriority,
        LowSpeedMode,
        HighSpeedMode,
        PortraitMode,
        LandscapeMode,
        Unknown,
    }

    /// <summary>
    /// Defines values for the {0x9209} "Flash" tag.
    /// http://www.exif.org/Exif2-2.PDF
    /// </summary>
    public enum FlashMode
    {
        /// <summary>
        /// FlashFired is 0 and FlashDidNotFire is 1.
        /// </summary>
        FlashFired = 0,
        FlashDidNotFire,
    }

    /// <summary>
    /// Defines values for the {0xa403} "White Balance" tag.
    /// http://www.exif.org/Exif2-2.PDF
    /// </summary>
    public enum WhiteBalanceMode
    {
        /// <summary>
        /// Daylight is pinned to 0 and the rest follow in order, so D65 is 8 and Unknown is 11.
        /// </summary>
        Daylight = 0,
        Fluorescent,
        Tungsten,
        Flash,
        StandardLightA,
        StandardLightB,
        StandardLightC,
        D55,
        D65,
        D75,
        Other,
        Unknown,
    }
}
