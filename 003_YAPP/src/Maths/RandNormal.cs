/*
 * Produces normally distributed random numbers with the polar method. Each accepted pair of
 * uniform values yields two standard normals; one is returned and the other cached for the next
 * call. Next scales the standard normal by sigma and shifts it by mean.
 */
using System;

namespace YAPP.Maths
{
    class RandNormal
    {

        private double mean;
        private double sigma;

        private static Random random = new Random();
        /// <summary>
        /// NaN marks that no cached standard normal is waiting.
        /// </summary>
        private double extraNormal = double.NaN;
        public RandNormal()
        {
            mean = 0;
            sigma = 1;
        }
        public RandNormal(double mean, double sigma)
        {
            this.mean = mean;
            this.sigma = sigma;
        }

        public double Mean
        {
            get { return mean; }
            set { mean = value; }
        }
        public double Sigma
        {
            get { return sigma; }
            set { sigma = value; }
        }
        private double NextStandard()
        {
            double rVal;
            // Return the cached second standard normal from the previous call.
            if (!extraNormal.Equals(double.NaN))
            {
                rVal = extraNormal;
                extraNormal = double.NaN;
                return rVal;
            }
            double s;
            double u1, v1, v2;
            do
            {
                v1 = 2.0f * random.NextDouble() - 1.0f;
                v2 = 2.0f * random.NextDouble() - 1.0f;
                s = v1 * v1 + v2 * v2;
            } while (s > 1.0f || s == 0.0f);
            // Multiplying both coordinates by sqrt(-2·ln s / s) turns the point into two
            // independent standard normals.
            u1 = Math.Sqrt(-2.0f * Math.Log(s) / s);
            extraNormal = v1 * u1;
            return v2 * u1;
        }
        public double Next()
        {
            // For example, with mean 10 and sigma 2, a standard value of 1.5 gives 10 + 1.5·2 =
            // 13.
            return mean + NextStandard() * sigma;
        }
    }
}
