/*
 * The contract a component works through during a solution: it reads inputs, writes outputs,
 * reports messages, and checks or repairs values. Paired In and Out members mirror each other for
 * the two sides, and each takes an int index. Getters come at item, array, pear, twig and tree
 * granularity. Each getter returns a bool and hands its value through an out parameter. The Verify
 * family takes caller-given names to use in its messages. The Rectify family receives its value by
 * ref, so it can replace the caller's variable in place.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2.Components;

/// <summary>
/// Every member is abstract here, so behaviour on a bad index or a missing value depends on the
/// implementing class.
/// </summary>
public interface IDataAccess
{
  Solution Solution { get; }
  CallStack Callstack { get; }

  /// <summary>
  /// CountIn and CountOut sit beside the per-index AccessIn, NameIn, CoverageIn and their Out
  /// twins, which all take an int index.
  /// </summary>
  int CountIn { get; }
  int CountOut { get; }
  Access AccessIn(int index);
  Access AccessOut(int index);
  string NameIn(int index);
  string NameOut(int index);

  FleetingCustomData CustomData { get; }

  int Index { get; }
  int Iterations { get; }

  Coverage CoverageIn(int index);
  Coverage CoverageOut(int index);
  bool HasInputChanged(int index);

  /// <summary>
  /// Remarks, warnings and errors each have three overloads: text and details only, or followed by
  /// a params array of MessageAction or MessageDelegate. With params, a caller may pass any number
  /// of actions, including none.
  /// </summary>
  void AddRemark(string text, string details);
  void AddRemark(string text, string details, params MessageAction[] actions);
  void AddRemark(string text, string details, params MessageDelegate[] actions);

  void AddWarning(string text, string details);
  void AddWarning(string text, string details, params MessageAction[] actions);
  void AddWarning(string text, string details, params MessageDelegate[] actions);

  void AddError(string text, string details);
  void AddError(string text, string details, params MessageAction[] actions);
  void AddError(string text, string details, params MessageDelegate[] actions);

  /// <summary>
  /// Takes an already built Message, in place of the text-and-details overloads above.
  /// </summary>
  void AddMessage(Message message);

  void SetProgress(int percentage);

  /// <summary>
  /// C# requires an out parameter to be assigned before the method returns, even on failure, so
  /// only the bool return says whether the value is usable.
  /// </summary>
  bool GetItem<T>(int index, out T value);
  /// <summary>
  /// These variants return the raw object together with a type, curve or surface assistant
  /// interface for working with it.
  /// </summary>
  bool GetItemWithTypeAssistant(int index, out object value, out ITypeAssistant assistant);
  bool GetItemWithCurveAssistant(int index, out object value, out ICurveAssistant assistant);
  bool GetItemWithSurfaceAssistant(int index, out object value, out ISurfaceAssistant assistant);
  bool GetCurve(int index, out ICurve curve);

  /// <summary>
  /// Addresses the input by a Guid pin id instead of by position.
  /// </summary>
  bool GetItem<T>(Guid pinId, out T value);

  /// <summary>
  /// Each tolerance overload fills a different out shape: absolute only, absolute plus relative, or
  /// angular as an Angle.
  /// </summary>
  bool GetTolerance(out double absoluteTolerance);
  bool GetTolerance(out double absoluteTolerance, out double relativeTolerance);
  bool GetTolerance(out Angle angularTolerance);

  /// <summary>
  /// Written fully qualified so it cannot be read as Rhino.UnitSystem, which the next overload
  /// takes.
  /// </summary>
  bool GetUnitSystem(out Grasshopper2.Parameters.Standard.UnitSystem unitSystem);

  bool GetUnitScaling(out double unitSystemScaling);
  bool GetUnitScaling(Rhino.UnitSystem baseSystem, out double unitSystemScaling);

  bool GetLanguage(out Language language);
  bool GetTransform(int index, out Transform transform);
  bool GetQuaternion(int index, out Quaternion quaternion);

  /// <summary>
  /// GetNull and GetMeta return their answer directly instead of through an out parameter.
  /// </summary>
  bool GetNull(int index);
  MetaData GetMeta(int index);

  /// <summary>
  /// These return the items, null flags and metadata of one input as separate arrays.
  /// SetTwig&lt;T&gt; accepts the same three arrays back.
  /// </summary>
  bool GetItemArray<T>(int index, out T[] items);
  bool GetNullArray(int index, out bool[] nulls);
  bool GetMetaArray(int index, out MetaData[] metas);

  /// <summary>
  /// Generic Pear, Twig and Tree getters give typed data, and the I-prefixed ones give untyped
  /// interfaces.
  /// </summary>
  bool GetPear<T>(int index, out Pear<T> pear);
  bool GetTwig<T>(int index, out Twig<T> twig);
  bool GetTree<T>(int index, out Tree<T> tree);
  bool GetIPear(int index, out IPear pear);
  bool GetIPearWithTypeAssistant(int index, out IPear pear, out ITypeAssistant assistant);
  bool GetIPearWithCurveAssistant(int index, out IPear pear, out ICurveAssistant assistant);
  bool GetIPearWithSurfaceAssistant(int index, out IPear pear, out ISurfaceAssistant assistant);
  bool GetITwig(int index, out ITwig twig);
  bool GetITree(int index, out ITree tree);
  bool GetIPears(int index, out IPear[] pears);
  bool GetPears<T>(int index, out Pear<T>[] pears);
  /// <summary>
  /// This overload takes no index and also returns an indexMap. The next overload limits the inputs
  /// through params; called without arguments, it receives an empty array.
  /// </summary>
  void GetIPears(out IPear[] pears, out int[] indexMap);
  void GetIPears(out IPear[] pears, out int[] indexMap, params int[] inputs);

  /// <summary>
  /// SetTwig&lt;T&gt; defaults metas and nulls to null, so a caller may pass values alone.
  /// </summary>
  void SetItem(int index, object value);
  void SetItem(int index, object value, MetaData meta);
  void SetPear(int index, IPear pear);
  void SetTwig(int index, ITwig twig);
  void SetTwig<T>(int index, T[] values, MetaData[] metas = null, bool[] nulls = null);
  void SetTree(int index, ITree tree);

  /// <summary>
  /// The first argument is the index of the parameter that supplies the indices, and limit is
  /// passed alongside it.
  /// </summary>
  bool GetIndex(int indexParameter, int limit, out int index);
  bool GetIndices(int indexParameter, int limit, out Twig<int> indices);
  IndexModifier GetIndexing(int index);

  bool GetSingularTreeValue<T>(int parameter, string name, out T value);

  /// <summary>
  /// Returns a plane plus the points both as Point3d and as Point2d, through three out parameters.
  /// </summary>
  bool GetPointsInPlane(int planeParameter, int pointParameter, out Plane plane, out Point3d[] points3,
    out Point2d[] points2);

  /// <summary>
  /// Verify runs the caller's predicate on the value. The details argument defaults to null.
  /// </summary>
  void Verify<T>(T value, Func<T, bool> check, string text, string details = null);

  /// <summary>
  /// The interval is a tuple (a, b), given for both double and int values.
  /// </summary>
  void VerifyDomain(double value, (double a, double b) interval, string name);
  void VerifyDomain(int value, (int a, int b) interval, string name);
  /// <summary>
  /// The vector is passed by ref, so the implementation can overwrite the caller's vector.
  /// </summary>
  void VerifyUnitVector(ref Vector3d value, string name);
  void VerifyNonZeroVector(Vector3d vector, string name);
  void VerifyNonParallel(Vector3d a, Vector3d b, double tolerance, string nameA, string nameB);
  void VerifyNonEmpty(string text, string name);
  void VerifyNonEmpty(Array array, string name);
  void VerifyNonEqual(double a, double b, string nameA, string nameB);
  /// <summary>
  /// The overloads with an extra delta or tolerance argument let the caller set the comparison
  /// threshold, unlike the shorter forms.
  /// </summary>
  void VerifyNonEqual(double a, double b, double delta, string nameA, string nameB);
  void VerifyNonEqual(int a, int b, string nameA, string nameB);
  void VerifyNonCoincident(Point2d a, Point2d b, string nameA, string nameB);
  void VerifyNonCoincident(Point2d a, Point2d b, double tolerance, string nameA, string nameB);
  void VerifyNonCoincident(Point3d a, Point3d b, string nameA, string nameB);
  void VerifyNonCoincident(Point3d a, Point3d b, double tolerance, string nameA, string nameB);
  void VerifyNonColinear(Point3d a, Point3d b, Point3d c, string nameA, string nameB, string nameC);
  void VerifyNonColinear(Point3d a, Point3d b, Point3d c, double tolerance, string nameA, string nameB, string nameC);

  /// <summary>
  /// Leaf and item counts are each checked against a minimum and a maximum, or compared between two
  /// twigs.
  /// </summary>
  void VerifyTwigLeafCount(ITwig twig, int minimum, int maximum, string name, string details = null);
  void VerifyTwigItemCount(ITwig twig, int minimum, int maximum, string name, string details = null);
  void VerifyEqualTwigLeafCount(ITwig a, ITwig b, string nameA, string nameB);
  void VerifyEqualTwigItemCount(ITwig a, ITwig b, string nameA, string nameB);
  /// <summary>
  /// On top of checking, these hand the matching assistant back through out.
  /// </summary>
  void VerifyAssistant(object value, out ITypeAssistant assistant);
  void VerifyCurveAssistant(object value, out ICurveAssistant assistant);
  void VerifySurfaceAssistant(object value, out ISurfaceAssistant assistant);

  /// <summary>
  /// Both overloads return an IPear: one applies a Transform, the other a Deform.
  /// </summary>
  IPear TryTransform(IPear value, Transform transformation);
  IPear TryTransform(IPear pear, Deform deformation);

  /// <summary>
  /// The value is passed by ref together with a check and a repair function, so a value that fails
  /// check can be replaced by the output of repair.
  /// </summary>
  void Rectify<T>(ref T value, Func<T, bool> check, Func<T, T> repair, string text, string details = null);
  /// <summary>
  /// One overload also takes a double limit in addition to the name.
  /// </summary>
  void RectifyPositive(ref double t, string name);
  void RectifyPositive(ref double t, double limit, string name);
  void RectifyPositive(ref int t, string name);
  void RectifyNonNegative(ref double t, string name);
  void RectifyNonNegative(ref int t, string name);
  void RectifyDomain(ref int value, (int a, int b) interval, string name);
  void RectifyDomain(ref double value, (double a, double b) interval, string name);
  /// <summary>
  /// Only the first argument is by ref, so in these comparisons a is the value that can change
  /// while b stays fixed.
  /// </summary>
  void RectifyLessThan(ref int a, int b, string nameA, string nameB);
  void RectifyLessThan(ref double a, double b, string nameA, string nameB);
  void RectifyLessThanOrEqualTo(ref int a, int b, string nameA, string nameB);
  void RectifyLessThanOrEqualTo(ref double a, double b, string nameA, string nameB);

  /// <summary>
  /// Because of Obsolete, every call compiles with a warning. The int is taken by ref, and T must
  /// be an Enum, with fallback typed as T.
  /// </summary>
  [Obsolete("Consider just using GetItem with the Enum type as constraint.")]
  void RectifyEnum<T>(ref int value, T fallback, string name, string kind) where T : Enum;
}
