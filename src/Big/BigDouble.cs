/*
 * Arithmetic on numbers kept as a numerator and a base-ten exponent. New values pass through the
 * private constructor, which scales the numerator by its order of magnitude and moves that into
 * the exponent. Addition rescales the smaller-exponent term to the larger exponent, and
 * subtraction negates and adds. The comparisons, Min and Max test the sign of a difference.
 * Doubles convert implicitly, so literals mix freely with BigDouble operands.
 */
using System;
using System.Globalization;
using UniRx;

namespace Big {
    /// <summary>
    /// A number as numerator × 10^exponent, with 1 ≤ |numerator| &lt; 10 or a numerator of 0, so it goes far past
    /// double's range.
    /// </summary>
    public struct BigDouble {
        public double numerator;
        public long exponent;

        public BigDouble(double value) : this(value, 0) {
        }

        BigDouble(double numerator, long exponent) {
            this.numerator = numerator;
            // Zero always gets exponent 0, so every zero prints and compares alike.
            this.exponent = numerator == 0 ? 0 : exponent;
            if(numerator != 0) {
                // Example: 250 gives floor(log10 250) = 2, so the numerator becomes 2.5 and the
                // exponent grows by 2.
                long shift = (long) Math.Floor(Math.Log10(Math.Abs(numerator)));
                this.numerator /= Math.Pow(10, shift);
                this.exponent += shift;
                // Log10 can land one off near a power of ten.
                if(Math.Abs(this.numerator) >= 10) {
                    this.numerator /= 10;
                    this.exponent++;
                } else if(Math.Abs(this.numerator) < 1) {
                    this.numerator *= 10;
                    this.exponent--;
                }
            }
        }

        public static implicit operator BigDouble(double value) {
            return new BigDouble(value);
        }

        public static BigDouble operator +(BigDouble a, BigDouble b) {
            if(a.numerator == 0) {
                return b;
            }
            if(b.numerator == 0) {
                return a;
            }
            if(a.exponent < b.exponent) {
                (a, b) = (b, a);
            }
            // Example: 2e5 + 3e3 adds 3 × 10^-2 to 2, giving 2.03e5. With an exponent gap past
            // about 308 the Pow term becomes 0 and b drops out.
            return new BigDouble(a.numerator + b.numerator * Math.Pow(10, b.exponent - a.exponent), a.exponent);
        }

        public static BigDouble operator -(BigDouble a, BigDouble b) {
            // b is a copy of the caller's struct, so negating it changes nothing outside.
            b.numerator = -b.numerator;
            return a + b;
        }

        public static BigDouble operator *(BigDouble a, BigDouble b) {
            return new BigDouble(a.numerator * b.numerator, a.exponent + b.exponent);
        }

        public static BigDouble operator /(BigDouble a, BigDouble b) {
            return new BigDouble(a.numerator / b.numerator, a.exponent - b.exponent);
        }

        public static bool operator >(BigDouble a, BigDouble b) {
            // Equal values subtract to the normalized zero, so both > and < give false.
            return (a - b).numerator > 0;
        }

        public static bool operator <(BigDouble a, BigDouble b) {
            return (a - b).numerator < 0;
        }

        public static BigDouble Max(BigDouble a, BigDouble b) {
            return a > b ? a : b;
        }

        public static BigDouble Min(BigDouble a, BigDouble b) {
            return a < b ? a : b;
        }

        public int ToInt() {
            return (int) (numerator * Math.Pow(10, exponent));
        }

        public override string ToString() {
            // Plain digits while they fit in a double's fifteen exact digits, which also drops rounding noise.
            if(exponent > -15 && exponent < 15) {
                // Example: numerator 2.7 with exponent 1 prints "27".
                return (numerator * Math.Pow(10, exponent)).ToString("G15", CultureInfo.InvariantCulture);
            }
            return numerator.ToString("G15", CultureInfo.InvariantCulture) + "e" + exponent;
        }
    }

    public class BigDoubleReactiveProperty : ReactiveProperty<BigDouble> {
    }
}
