// Stand-in for the host SDK: Rhino.ApplicationSettings.Installation, the kind of licence the application runs under.
namespace Rhino.ApplicationSettings
{
  public enum Installation
  {
    Undefined = 0,
    Commercial,
    Educational,
    EducationalLab,
    NotForResale,
    NotForResaleLab,
    Beta,
    BetaLab,
    Evaluation,
    Corporate,
    EvaluationTimed
  }
}
