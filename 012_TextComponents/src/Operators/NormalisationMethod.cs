/*
 * Lists the four Unicode normalisation forms, each with a display name, a description and a tint
 * for the user interface.
 */
using Grasshopper2.UI;

namespace TextComponents.Operators
{
  /// <summary>
  /// The values follow a bit pattern. Value 1 marks composition and value 2 marks decomposition,
  /// and value 4 is added for the fuzzy forms. That gives 1, 2, 5 and 6.
  /// </summary>
  public enum NormalisationMethod
  {
    [UiInfo("Combine pairs of characters if the result remains visually identical (NFC).")]
    [UiName("Exact Comp"), UiTint("Lime7")] ExactComposition = 0b_01,
    [UiInfo("Split characters into pairs if the result remains visually identical (NFD).")]
    [UiName("Exact Decomp"), UiTint("Lime4")] ExactDecomposition = 0b__10,

    [UiInfo("Combine pairs of characters if the result remains semantically identical (NFKC).")]
    [UiName("Fuzzy Comp"), UiTint("Orange7")] FuzzyComposition = 0b_101,
    [UiInfo("Split characters into pairs if the result remains semantically identical (NFKD).")]
    [UiName("Fuzzy Decomp"), UiTint("Orange4")] FuzzyDecomposition = 0b_110
  }
}
