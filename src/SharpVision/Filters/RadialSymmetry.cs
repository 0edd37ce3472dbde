using System;

namespace SharpVision.Filters{
    /// <summary>
    /// Class containing methods in relation to radial symmetry.
    /// </summary>
    public class RadialSymmetry{
        #region private methods
        /// <summary>
        /// Core of the transform. Every pixel whose gradient length exceeds gradientThreshold casts
        /// a positive vote radius pixels along its gradient and a negative vote the same distance
        /// against it. The vote map is then clamped, scaled and blurred into dst; every pixel of
        /// dst is overwritten, so its prior contents do not matter.
        /// </summary>
        private static ImageBuffer Single(Gradient gradient, ImageBuffer dst, int radius, double gradientThreshold, bool fastBlur){
            if(gradient.X.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Radial symmetry can only be processed on grayscale image buffers.");

            dst = Helper.CheckSizeAndFormat(gradient.X, dst);

            // orientation counts votes and magnitude sums gradient lengths per pixel. Both are
            // only added to, so they must start at zero for the sums to be right.
            ImageBuffer orientation = dst.CreateFrom();
            ImageBuffer magnitude = dst.CreateFrom();

            // K caps the vote count before it is squared; radius 1 uses a lower cap than larger
            // radii.
            double K = (radius == 1) ? 8: 9.9;
            // divK = radius / K³, so a pixel whose count sits at the cap K yields magnitude *
            // radius / K. At radius 1 that is 1/512 ≈ 0.00195 per unit of magnitude·on². At radius
            // 3 it is 3/970.3 ≈ 0.00309, so a capped pixel with summed magnitude 50 gives 50 * 3 /
            // 9.9 ≈ 15.2.
            double divK = radius / (K*K*K);
            int m, p;
            double absgrad;

            for(int i=0; i<dst.Height; i++){
                for(int j=0; j<dst.Width; j++){
                    // Euclidean gradient length; a gradient of (3, 4) gives 5.
                    absgrad = Math.Sqrt((gradient.X[j, i] * gradient.X[j, i]) + (gradient.Y[j, i] * gradient.Y[j, i]));
                    // Using <= means a zero gradient is always skipped, even with threshold 0,
                    // which keeps the division below from producing NaN.
                    if(absgrad <= gradientThreshold)
                        continue;

                    // Offset of about radius pixels along the unit gradient, rounded to whole
                    // pixels. Gradient (3, 4) at radius 2 gives m = round(1.2) = 1 and p =
                    // round(1.6) = 2. Math.Round rounds halves to even, so 0.5 becomes 0 and 2.5
                    // becomes 2.
                    m = (int)Math.Round(radius * gradient.X[j, i] / absgrad);
                    p = (int)Math.Round(radius * gradient.Y[j, i] / absgrad);

                    // Votes that fall outside the image are dropped, not clamped, so responses
                    // near the border are weaker.
                    if(orientation.IsInside(j+m, i+p)){
                        orientation[j+m,i+p] = orientation[j+m, i+p] + 1;
                        magnitude[j+m,i+p] = magnitude[j+m, i+p] + absgrad;
                    }
                    // The opposite pixel gets a negative vote and negative magnitude; where both
                    // kinds land on one pixel they cancel.
                    if(orientation.IsInside(j-m, i-p)){
                        orientation[j-m,i-p] = orientation[j-m, i-p] - 1;
                        magnitude[j-m,i-p] = magnitude[j-m, i-p] - absgrad;
                    }
                }
            }

            dst.ForEachPixel(delegate(int index){
                                // Clamp the count to [-K, K]. Squaring discards its sign, so the
                                // sign of the output comes only from the summed magnitude.
                                double on = Math.Max(-K, Math.Min(orientation[index], K));
                                dst[index] = divK * magnitude[index] * on * on; 
                             }); 

            // The blur runs in place on dst after scaling. The box size is radius and the Gaussian
            // uses 0.5 * radius in both directions, so larger radii are smoothed more.
            if(fastBlur)
                Blur.FastBox(dst, radius, radius);
            else
                Blur.Gaussian(dst, 0.5*radius, 0.5*radius);
            
            return dst;
        }

        /// <summary>
        /// Same as the Single core but only positive votes are cast, so orientation and magnitude
        /// are never negative and the output is never negative before blurring.
        /// </summary>
        private static ImageBuffer SingleDark(Gradient gradient, ImageBuffer dst, int radius, double gradientThreshold, bool fastBlur){
            if(gradient.X.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Radial symmetry can only be processed on grayscale image buffers.");

            dst = Helper.CheckSizeAndFormat(gradient.X, dst);

            ImageBuffer orientation = dst.CreateFrom();
            ImageBuffer magnitude = dst.CreateFrom();

            double K = (radius == 1) ? 8: 9.9;
            double divK = radius / (K*K*K);
            int m, p;
            double absgrad;

            for(int i=0; i<dst.Height; i++){
                for(int j=0; j<dst.Width; j++){
                    absgrad = Math.Sqrt((gradient.X[j, i] * gradient.X[j, i]) + (gradient.Y[j, i] * gradient.Y[j, i]));
                    if(absgrad <= gradientThreshold)
                        continue;

                    m = (int)Math.Round(radius * gradient.X[j, i] / absgrad);
                    p = (int)Math.Round(radius * gradient.Y[j, i] / absgrad);

                    if(orientation.IsInside(j+m, i+p)){
                        orientation[j+m,i+p] = orientation[j+m, i+p] + 1;
                        magnitude[j+m,i+p] = magnitude[j+m, i+p] + absgrad;
                    }
                }
            }

            dst.ForEachPixel(delegate(int index){
                                // Counts are never negative here, so only the upper bound K is
                                // applied.
                                double on = (orientation[index] < K) ? orientation[index]: K;
                                dst[index] = divK * magnitude[index] * on * on; 
                             }); 

            if(fastBlur)
                Blur.FastBox(dst, radius, radius);
            else
                Blur.Gaussian(dst, 0.5*radius, 0.5*radius);
            
            return dst;
        }

        /// <summary>
        /// Same as the Single core but only negative votes are cast, so orientation and magnitude
        /// are never positive and the output is zero or negative before blurring.
        /// </summary>
        private static ImageBuffer SingleLight(Gradient gradient, ImageBuffer dst, int radius, double gradientThreshold, bool fastBlur){
            if(gradient.X.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Radial symmetry can only be processed on grayscale image buffers.");

            dst = Helper.CheckSizeAndFormat(gradient.X, dst);

            ImageBuffer orientation = dst.CreateFrom();
            ImageBuffer magnitude = dst.CreateFrom();

            double K = (radius == 1) ? 8: 9.9;
            double divK = radius / (K*K*K);
            int m, p;
            double absgrad;

            for(int i=0; i<dst.Height; i++){
                for(int j=0; j<dst.Width; j++){
                    absgrad = Math.Sqrt((gradient.X[j, i] * gradient.X[j, i]) + (gradient.Y[j, i] * gradient.Y[j, i]));
                    if(absgrad <= gradientThreshold)
                        continue;

                    m = (int)Math.Round(radius * gradient.X[j, i] / absgrad);
                    p = (int)Math.Round(radius * gradient.Y[j, i] / absgrad);

                    if(orientation.IsInside(j-m, i-p)){
                        orientation[j-m,i-p] = orientation[j-m, i-p] - 1;
                        magnitude[j-m,i-p] = magnitude[j-m, i-p] - absgrad;
                    }
                }
            }

            dst.ForEachPixel(delegate(int index){
                                // Counts never exceed zero here, so only the lower bound matters;
                                // on² stays positive and the negative magnitude gives the sign.
                                double on = Math.Max(-K, Math.Min(orientation[index], K));
                                dst[index] = divK * magnitude[index] * on * on; 
                             }); 

            if(fastBlur)
                Blur.FastBox(dst, radius, radius);
            else
                Blur.Gaussian(dst, 0.5*radius, 0.5*radius);
            
            return dst;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Calculates the radial symmetry of an input image, using a specified radius.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="radius">
        /// The radius in pixels at which the transform is to be computed.
        /// </param>
        /// <param name="gradientThreshold">
        /// The value the gradient magnitude must exceed for it to be taken into account in the computation.
        /// </param>
        /// <param name="fastBlur">
        /// Whether to use a faster blur algorithm, or a more accurate one.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer Single(ImageBuffer src, ImageBuffer dst, int radius, double gradientThreshold, bool fastBlur){
            // dst is sized against src here and checked again against gradient.X in the core, so
            // the gradient must match src in size.
            dst = Helper.CheckSizeAndFormat(src, dst);
            return Single(new Gradient(src, GradientType.Sobel3x3), dst, radius, gradientThreshold, fastBlur);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image, using a specified radius
        /// with a default gradient threshold of 0. Uses a slower blur algorithm than the 
        /// overriden method.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="radius">
        /// The radius in pixels at which the transform is to be computed.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer Single(ImageBuffer src, ImageBuffer dst, int radius){
            // Threshold 0 still skips pixels with zero gradient; false selects the Gaussian blur.
            return Single(src, dst, radius, 0, false);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image for the full range 
        /// of specified radiuses.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="startRadius">
        /// The smallest radius at which to compute the transform.
        /// </param>
        /// <param name="endRadius">
        /// The largest radius at which to compute the transform.
        /// </param>
        /// <param name="step">
        /// The difference between each computed radius.
        /// </param>
        /// <param name="gradientThreshold">
        /// The value the gradient magnitude must exceed for it to be taken into account in the computation.
        /// </param>
        /// <param name="fastBlur">
        /// Whether to use a faster blur algorithm, or a more accurate one.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer Full(ImageBuffer src, ImageBuffer dst, int startRadius, int endRadius, int step,
                                       double gradientThreshold, bool fastBlur){
            // The format is checked before the gradient is built, so a color buffer fails before
            // any work is done.
            if(src.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Radial symmetry can only be processed on grayscale image buffers.");

            dst = Helper.CheckSizeAndFormat(src, dst);
            // The gradient is computed once and shared by all radii.
            Gradient gradient = new Gradient(src, GradientType.Sobel3x3);
            // temp is created from dst, so it already matches size and format. The core's return
            // value is discarded, and each call overwrites every pixel of temp, so it needs no
            // clearing between radii.
            ImageBuffer temp = dst.CreateFrom();

            // step must be positive: a zero or negative step with startRadius <= endRadius never
            // ends. If startRadius > endRadius no radius is added and dst is returned as prepared.
            for(int i=startRadius; i<=endRadius; i+=step){
                Single(gradient, temp, i, gradientThreshold, fastBlur);
                // Results are added onto dst, so a caller-supplied dst that is not zero carries
                // its old values into the sum.
                dst.ForEachPixel(delegate(int j){ dst[j] +=  temp[j]; });
            }
            return dst;
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image for the full range 
        /// of specified radiuses. Uses a slower blur algorithm than the overriden 
        /// method and a gradient threshold of 0.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="endRadius">
        /// The largest radius at which to compute the transform.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer Full(ImageBuffer src, ImageBuffer dst, int endRadius){
            // Sums radii 1 through endRadius in steps of 1.
            return Full(src, dst, 1, endRadius, 1, 0, false);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image with dark affiliation, using a specified radius.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="radius">
        /// The radius in pixels at which the transform is to be computed.
        /// </param>
        /// <param name="gradientThreshold">
        /// The value the gradient magnitude must exceed for it to be taken into account in the computation.
        /// </param>
        /// <param name="fastBlur">
        /// Whether to use a faster blur algorithm, or a more accurate one.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer SingleDark(ImageBuffer src, ImageBuffer dst, int radius, double gradientThreshold, bool fastBlur){
            dst = Helper.CheckSizeAndFormat(src, dst);
            return SingleDark(new Gradient(src, GradientType.Sobel3x3), dst, radius, gradientThreshold, fastBlur);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image with dark affiliation, using a specified radius
        /// with a default gradient threshold of 0. Uses a slower blur algorithm than the 
        /// overriden method.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="radius">
        /// The radius in pixels at which the transform is to be computed.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer SingleDark(ImageBuffer src, ImageBuffer dst, int radius){
            return SingleDark(src, dst, radius, 0, false);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image with dark affiliation for the full range 
        /// of specified radiuses.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="startRadius">
        /// The smallest radius at which to compute the transform.
        /// </param>
        /// <param name="endRadius">
        /// The largest radius at which to compute the transform.
        /// </param>
        /// <param name="step">
        /// The difference between each computed radius.
        /// </param>
        /// <param name="gradientThreshold">
        /// The value the gradient magnitude must exceed for it to be taken into account in the computation.
        /// </param>
        /// <param name="fastBlur">
        /// Whether to use a faster blur algorithm, or a more accurate one.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer FullDark(ImageBuffer src, ImageBuffer dst, int startRadius, int endRadius, int step,
                                           double gradientThreshold, bool fastBlur){
            if(src.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Radial symmetry can only be processed on grayscale image buffers.");

            dst = Helper.CheckSizeAndFormat(src, dst);
            Gradient gradient = new Gradient(src, GradientType.Sobel3x3);
            ImageBuffer temp = dst.CreateFrom();

            for(int i=startRadius; i<=endRadius; i+=step){
                // Same accumulation as Full, using only the positive votes of each radius.
                SingleDark(gradient, temp, i, gradientThreshold, fastBlur);
                dst.ForEachPixel(delegate(int j){ dst[j] +=  temp[j]; });
            }
            return dst;
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image with dark affiliation for the full range 
        /// of specified radiuses. Uses a slower blur algorithm than the overriden 
        /// method and a gradient threshold of 0.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="endRadius">
        /// The largest radius at which to compute the transform.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer FullDark(ImageBuffer src, ImageBuffer dst, int endRadius){
            return FullDark(src, dst, 1, endRadius, 1, 0, false);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image with light affiliation, using a specified radius.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="radius">
        /// The radius in pixels at which the transform is to be computed.
        /// </param>
        /// <param name="gradientThreshold">
        /// The value the gradient magnitude must exceed for it to be taken into account in the computation.
        /// </param>
        /// <param name="fastBlur">
        /// Whether to use a faster blur algorithm, or a more accurate one.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer SingleLight(ImageBuffer src, ImageBuffer dst, int radius, double gradientThreshold, bool fastBlur){
            dst = Helper.CheckSizeAndFormat(src, dst);
            return SingleLight(new Gradient(src, GradientType.Sobel3x3), dst, radius, gradientThreshold, fastBlur);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image with light affiliation, using a specified radius
        /// with a default gradient threshold of 0. Uses a slower blur algorithm than the 
        /// overriden method.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="radius">
        /// The radius in pixels at which the transform is to be computed.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer SingleLight(ImageBuffer src, ImageBuffer dst, int radius){
            return SingleLight(src, dst, radius, 0, false);
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image with light affiliation for the full range 
        /// of specified radiuses.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="startRadius">
        /// The smallest radius at which to compute the transform.
        /// </param>
        /// <param name="endRadius">
        /// The largest radius at which to compute the transform.
        /// </param>
        /// <param name="step">
        /// The difference between each computed radius.
        /// </param>
        /// <param name="gradientThreshold">
        /// The value the gradient magnitude must exceed for it to be taken into account in the computation.
        /// </param>
        /// <param name="fastBlur">
        /// Whether to use a faster blur algorithm, or a more accurate one.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer FullLight(ImageBuffer src, ImageBuffer dst, int startRadius, int endRadius, int step,
                                            double gradientThreshold, bool fastBlur){
            if(src.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Radial symmetry can only be processed on grayscale image buffers.");

            dst = Helper.CheckSizeAndFormat(src, dst);
            Gradient gradient = new Gradient(src, GradientType.Sobel3x3);
            ImageBuffer temp = dst.CreateFrom();

            for(int i=startRadius; i<=endRadius; i+=step){
                // Same accumulation as Full, using only the negative votes of each radius.
                SingleLight(gradient, temp, i, gradientThreshold, fastBlur);
                dst.ForEachPixel(delegate(int j){ dst[j] +=  temp[j]; });
            }
            return dst;
        }

        /// <summary>
        /// Calculates the radial symmetry of an input image 
        /// with light affiliation for the full range 
        /// of specified radiuses. Uses a slower blur algorithm than the overriden 
        /// method and a gradient threshold of 0.
        /// </summary>
        /// <param name="src">
        /// Source image
        /// </param>
        /// <param name="dst">
        /// Destination where the output is to be stored. Can be null.
        /// </param>
        /// <param name="endRadius">
        /// The largest radius at which to compute the transform.
        /// </param>
        /// <returns>
        /// The radial symmetry output.
        /// </returns>
        public static ImageBuffer FullLight(ImageBuffer src, ImageBuffer dst, int endRadius){
            return FullLight(src, dst, 1, endRadius, 1, 0, false);
        }
        #endregion public methods
    }
}
