namespace Grasshopper2.Types.Random;

/// <summary>Distribution algorithm for pseudo-random numbers.</summary>
public enum DistributionType
{
    /// <summary>No distribution; raw data.</summary>
    None = 0b000000,

#region Continuous

    /// <summary>Uniform distribution over a contiguous interval.</summary>
    Uniform = 0b000010,

    /// <summary>Triangular distribution over a contiguous interval.</summary>
    Triangular = 0b000100,

    /// <summary>Semi-circular distribution about the mean.</summary>
    Wigner = 0b000110,

    /// <summary>Normal distribution about the mean.</summary>
    Normal = 0b001010,

    /// <summary>Absolute value of a normally distributed random variable.</summary>
    FoldedNormal = 0b001100,

    /// <summary>Sum of uniformly distributed random numbers.</summary>
    IrwinHall = 0b001110,

    /// <summary>Normally distributed random numbers interpreted in a logarithmic domain.</summary>
    LogNormal = 0b010000,

    /// <summary>Square root of the sum of the squares of standard-normally distributed random variables.</summary>
    Chi = 0b010100,

    /// <summary>Distribution of the sum of squares of standard-normally distributed random variables.</summary>
    ChiSquare = 0b010110,

    /// <summary>Reals in the range between zero and one.</summary>
    Beta = 0b011110,

    /// <summary>Gamma distribution.</summary>
    Gamma = 0b100000,

    /// <summary>U-power distribution.</summary>
    UPower = 0b100010,

    /// <summary>Lorentzian distribution.</summary>
    Cauchy = 0b101000,

    /// <summary>Double exponential distribution about the mean.</summary>
    Laplace = 0b101010,

    /// <summary>Power-law distribution.</summary>
    Pareto = 0b101100,

    /// <summary>Weibull distribution.</summary>
    Weibull = 0b101110,

    /// <summary>Distribution of sums of exponentially distributed random numbers.</summary>
    Erlang = 0b110000,

    /// <summary>Gompertz distribution.</summary>
    Gompertz = 0b110010,

    /// <summary>Distribution of the magnitude of a vector with normally distributed components.</summary>
    Rayleigh = 0b110100,

    /// <summary>Continuous probability distribution.</summary>
    StudentT = 0b110110,

#endregion
#region Discrete

    /// <summary>Discrete uniform distribution.</summary>
    UniformDiscreet = 0b000011,

    /// <summary>Single trial with a given probability of success.</summary>
    Bernoulli = 0b1100101,

    /// <summary>Discrete probability distribution of the number of successes in repeated trials.</summary>
    Binomial = 0b1100111,

    /// <summary>Discrete probability distribution predicting the number of trials needed to reach success.</summary>
    Geometric = 0b1101001,

    /// <summary>Restricted variant of the Binomial distribution without replacement.</summary>
    HyperGeometric = 0b1101011,

    /// <summary>Discrete probability distribution of word ranks in natural language texts.</summary>
    Zipf = 0b1101101,

    /// <summary>Discrete probability distribution of the number of events in a fixed interval.</summary>
    Poisson = 0b1101111,

    /// <summary>Two-parameter generalisation of the Poisson distribution.</summary>
    ConwayMaxwell = 0b1110001

#endregion
}
