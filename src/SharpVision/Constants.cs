using System;

namespace SharpVision {
    /// <summary>
    /// Determines how a pixel's color should be evaluated.
    /// </summary>
    public enum BorderMode {
        /// <summary>
        /// Replicates the closest pixel that is a valid index in the image.
        /// </summary>
        Replicate = 0,
        /// <summary>
        /// Mirrors the invalid border pixel, so that it is a valid index in the image.
        /// </summary>
        Mirror = 1,
        /// <summary>
        /// Pixels having one or more invalid indexes will not be computed.
        /// </summary>
        Fill = 2,
        /// <summary>
        /// Wraps the border of the image back around to the opposite side. Infinite tiling.
        /// </summary>
        Tile = 3
    };

    /// <summary>
    /// Defines the color space of a buffer.
    /// Each of these color space is associated with a symbolic structure
    /// (RGB, AC1C2, HLS, HSV, LAB, LMS, LRGBY, LUV, XYZ, YCrCb, YUV)
    /// that simplifies access to the channels.
    /// </summary>
    public enum BufferColorSpace {
        /// <summary>
        /// Color space is undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Colors are defined as a combination of Red, Green Blue
        /// </summary>
        RGB = 1,
        /// <summary>
        /// Normalized RGB channels so that the sum of all channels is 1 for each pixel.
        /// </summary>
        NormalizedRGB = 2,
        /// <summary>
        /// Lightness-Red/Green-Blue/Yellow Opponent Channels
        /// </summary>
        LRGBY = 3,
        /// <summary>
        /// Luminescence-Chrominance Blue-Chrominance Red
        /// </summary>
        YCrCb = 4,
        /// <summary>
        /// Analogous to RGB "pure" colors
        /// </summary>
        XYZ = 5,
        /// <summary>
        /// Luminescence and Chrominance channels (SD Video)
        /// </summary>
        YUV = 6,
        /// <summary>
        /// Perceptually Uniform Color Space (+Anti-correlation over Red/Green & Blue/Yellow opponent channels)
        /// </summary>
        Lab = 7,
        /// <summary>
        /// Log10 of LMS conversion channels.
        /// </summary>
        Luv = 8,
        /// <summary>
        /// Color responses of a human cone cells
        /// </summary>
        LMS = 9,
        /// <summary>
        /// Generalized opponent-color space, created jointly by Buchsbaum and D'Zmura
        /// for physiologically motivated opponent-color coordinate systems
        /// </summary>
        AC1C2 = 10,
        /// <summary>
        /// User-oriented color space
        /// </summary>
        HSV = 11,
        /// <summary>
        /// Like HSV, with lightness instead of value
        /// </summary>
        HLS = 12,
    };

    /// <summary>
    /// Difines the number of channels an image buffer contains. 
    /// </summary>
    public enum BufferFormat {
        /// <summary>
        /// Property undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Grayscale single channel image buffer
        /// </summary>
        FormatGrayScale = 1,
        /// <summary>
        /// 3-channel image buffer
        /// </summary>
        FormatColor = 2
    };

    /// <summary>
    /// Index of a channel in an image buffer
    /// </summary>
    public enum Channel {
        /// <summary>
        /// First channel
        /// </summary>
        C0 = 0,
        /// <summary>
        /// Second channel
        /// </summary>
        C1 = 1,
        /// <summary>
        /// Third channel
        /// </summary>
        C2 = 2
    };
    
    /// <summary>
    ///  Colormap to use for false-coloring
    /// </summary>
    public enum ColorMaps {
        /// <summary>
        /// Classic rainbow
        /// </summary>
        Rainbow = 0
    }

    /// <summary>
    /// Downsampling methods
    /// </summary>
    public enum DownsamplingMethod {
        /// <summary>
        /// Zero makes nearest neighbor the default for an unassigned DownsamplingMethod.
        /// </summary>
        NearestNeighbor = 0,
        Box = 1,
        Gaussian = 2
    };

    /// <summary>
    /// Gradient type to use
    /// </summary>
    public enum GradientType {
        /// <summary>
        /// Derivative2x1 is zero, so an unassigned GradientType selects it. Every value here needs
        /// a matching kernel pair in the Gradient constructor; any other value makes that
        /// constructor throw.
        /// </summary>
        Derivative2x1 = 0,
        Derivative3x1 = 1,
        Sobel3x3 = 2,
        Prewitt3x3 = 3,
        Scharr3x3 = 4
    };

    /// <summary>
    /// Upsampling methods
    /// </summary>
    public enum UpsamplingMethod {
        /// <summary>
        /// Zero makes nearest neighbor the default for an unassigned UpsamplingMethod.
        /// </summary>
        NearestNeighbor = 0,
        Bilinear = 1, 
        Bicubic = 2
    };

    /// <summary>
    /// Kernel normalization types
    /// </summary>
    public enum KernelNormalization {
        /// <summary>
        /// No normalization
        /// </summary>
        None = 0,
        /// <summary>
        /// Normalize by sum
        /// </summary>
        Sum = 1,
        /// <summary>
        /// Normalize by absolute sum
        /// </summary>
        AbsSum = 2,
        /// <summary>
        /// Only normalize if max sum > 1
        /// </summary>
        MaxSum = 3
    };
    
    /// <summary>
    /// Properties for a wavelet decomposition
    /// </summary>
    public enum WaveletDecompositionType { Standard = 0, NonStandard = 1 };
    /// <summary>
    /// Types of detail in a wavelet decomposition
    /// </summary>
    public enum WaveletDetailType {
        /// <summary>
        /// Horizontal is zero, the default for an unassigned detail type.
        /// </summary>
        Horizontal = 0,
        Vertical = 1,
        Diagonal = 2
    };

    /// <summary>
    /// Wavelet types
    /// </summary>
    public enum WaveletType {
        /// <summary>
        /// No lifting required
        /// </summary>
        Haar = 0,
        /// <summary>
        /// One lifting required
        /// </summary>
        Daubechies4 = 1,
        /// <summary>
        /// 2 liftings required
        /// </summary>
        CDF9_7 = 2
    };

    /// <summary>
    /// Transform direction
    /// </summary>
    public enum TransformDir { Forward = 0, Reverse = 1 }

    /// <summary>
    /// RGB channel symbolic names
    /// </summary>
    public static class RGB {
        /// <summary>
        /// Channels are stored blue first: R is the third channel and B the first, the reverse of
        /// the letter order. Every other color space in this file keeps its letters in channel
        /// order. These are constants, so assemblies that use them hold the values compiled in and
        /// must be rebuilt if a mapping changes.
        /// </summary>
        public const Channel R = Channel.C2;
        public const Channel G = Channel.C1;
        public const Channel B = Channel.C0;
    }

    /// <summary>
    /// LRGBY channel symbolic names
    /// </summary>
    public static class LRGBY {
        public const Channel L  = Channel.C0;
        public const Channel RG = Channel.C1;
        public const Channel BY = Channel.C2;
    }

    /// <summary>
    /// YCrCb channel symbolic names
    /// </summary>
    public static class YCrCb {
        /// <summary>
        /// Cr is the second channel and Cb the third, in the order the name reads.
        /// </summary>
        public const Channel Y  = Channel.C0;
        public const Channel Cr = Channel.C1;
        public const Channel Cb = Channel.C2;
    }

    /// <summary>
    /// XYZ channel symbolic names
    /// </summary>
    public static class XYZ {
        public const Channel X = Channel.C0;
        public const Channel Y = Channel.C1;
        public const Channel Z = Channel.C2;
    }

    /// <summary>
    /// YUV channel symbolic names
    /// </summary>
    public static class YUV {
        public const Channel Y = Channel.C0;
        public const Channel U = Channel.C1;
        public const Channel V = Channel.C2;
    }

    /// <summary>
    /// Lab channel symbolic names
    /// </summary>
    public static class Lab {
        /// <summary>
        /// Lowercase a and b follow the usual Lab notation; L, a and b take channels 0, 1 and 2.
        /// </summary>
        public const Channel L = Channel.C0;
        public const Channel a = Channel.C1;
        public const Channel b = Channel.C2;
    }

    /// <summary>
    /// Luv channel symbolic names
    /// </summary>
    public static class Luv {
        public const Channel L = Channel.C0;
        public const Channel u = Channel.C1;
        public const Channel v = Channel.C2;
    }

    /// <summary>
    /// LMS channel symbolic names
    /// </summary>
    public static class LMS {
        public const Channel L = Channel.C0;
        public const Channel M = Channel.C1;
        public const Channel S = Channel.C2;
    }

    /// <summary>
    /// AC1C2 channel symbolic names
    /// </summary>
    public static class AC1C2 {
        public const Channel A  = Channel.C0;
        /// <summary>
        /// Inside this class C1 and C2 name these constants, so the enum members are reached
        /// through the Channel qualifier. C1 here is the second channel and C2 the third.
        /// </summary>
        public const Channel C1 = Channel.C1;
        public const Channel C2 = Channel.C2;
    }

    /// <summary>
    /// HSV channel symbolic names
    /// </summary>
    public static class HSV {
        public const Channel H = Channel.C0;
        public const Channel S = Channel.C1;
        public const Channel V = Channel.C2;
    }

    /// <summary>
    /// HLS channel symbolic names
    /// </summary>
    public static class HLS {
        public const Channel H = Channel.C0;
        /// <summary>
        /// Unlike HSV, the second channel here is lightness and saturation moves to the third, so
        /// code shared by HSV and HLS cannot read saturation from one channel index.
        /// </summary>
        public const Channel L = Channel.C1;
        public const Channel S = Channel.C2;
    }
}
