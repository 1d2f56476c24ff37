/*
 * Identifies random distributions, with None as zero. The continuous ones take even values grouped
 * by tens, and the discrete ones take odd values, mostly from 101 upward. UniformDiscreet is the
 * exception at 3.
 */
using System;

namespace Grasshopper.Types.Random
{
    public enum DistributionType
    {
        None = 0,

        Uniform = 2,
        Triangular = 4,
        Wigner = 6,

        Normal = 10,
        FoldedNormal = 12,
        IrwinHall = 14,
        LogNormal = 16,

        Chi = 20,
        ChiSquare = 22,

        Beta = 30,
        Gamma = 32,
        UPower = 34,

        Cauchy = 40,
        Laplace = 42,
        Pareto = 44,
        Weibull = 46,
        Erlang = 48,
        Gompertz = 50,
        Rayleigh = 52,
        StudentT = 54,

        UniformDiscreet = 3,

        Bernoulli = 101,
        Binomial = 103,
        Geometric = 105,
        HyperGeometric = 107,
        Zipf = 109,
        Poisson = 111,
        ConwayMaxwell = 113
    }
}
