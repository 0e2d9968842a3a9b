/*
 * Wraps System.Random with helpers for floats, symmetric ranges, angles, probabilities, strings
 * and byte buffers. Default is one shared instance, and each instance draws from its own
 * System.Random.
 */
using System;

namespace pellavel.math
{
    public class Random
    {
        #region static instances
        public static readonly Random Default = new Random();
        #endregion

        #region variables
        private System.Random m_generator = new System.Random();
        #endregion variables

        #region properties
        public int nextInt { get { return m_generator.Next(); } }
        public float nextFloat { get { return (float)m_generator.NextDouble(); } }
        /// <summary>
        /// Maps [0, 1) onto [-1, 1) by centring and doubling: a draw of 0.25 gives -0.5.
        /// </summary>
        public float nextFloatSym { get { return (float)(m_generator.NextDouble() - .5) * 2f; } }
        public bool nextBool { get { return m_generator.NextDouble() < .5; } }
        public float nextAngleDegree { get { return (float)(m_generator.NextDouble() * 360.0); } }
        public float nextAngleRadians { get { return (float)(m_generator.NextDouble() * Math.PI * 2.0); } }
        #endregion properties
        
        #region methods
        public bool NextProbability(float prob)
        {
            // At or below 0 the result is always false, and at or above 1 always true; neither
            // case draws a number.
            if (prob <= 0) return false;
            if (prob >= 1) return true;
            return nextFloat < prob;
        }

        public int Next(int a) { return m_generator.Next(a); }
        public int Next(int a, int b) { return m_generator.Next(a, b); }
        /// <summary>
        /// Next excludes its upper bound, so the result runs from -a+1 to a-1: a = 3 gives -2
        /// through 2. a must be at least 1, or the bounds cross and Next throws.
        /// </summary>
        public int NextSym(int a) { return m_generator.Next(-a + 1, a); }
        public float Next(float a, float b) { return (float)(a + m_generator.NextDouble() * (b - a)); }
        public float NextSym(float a) { return (float)((m_generator.NextDouble() - .5) * 2.0 * a); }

        public string NextString(int length)
        {
            string value = string.Empty;
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789<>";
            // Each outer pass appends up to five characters, as the inner counter runs 26, 20, 14,
            // 8, 2, until length is reached. Length 7 takes passes of 5 and 2, and zero or
            // negative length gives an empty string. Each character is drawn uniformly from the 64
            // listed.
            for (int nchar = length; nchar > 0; )
            {
                for (int rchar = 26; rchar > 0 && nchar > 0; rchar -= 6, nchar--)
                {
                    value += chars[m_generator.Next(chars.Length)];
                }
            }
            return value;
        }

        public byte[] NextBytes(int length)
        {
            byte[] bytes = new byte[length];
            m_generator.NextBytes(bytes);
            return bytes;
        }
        #endregion methods
    }
}
