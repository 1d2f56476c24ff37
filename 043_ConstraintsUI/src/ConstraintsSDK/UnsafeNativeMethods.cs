/*
 * Declares the managed side of a native constraints library: Cdecl delegate types for constraint
 * event callbacks, and Cdecl P/Invoke entry points bound to the library named by
 * Constants.ConstraintsSDKLibraryName. Native objects (constraints, constraint sets, identifiers,
 * identifier arrays and lists, solvers, sketch plane objects, settings) cross only as opaque
 * IntPtr handles. A Create or lookup call yields the handle, and later calls take it as their
 * first argument. RhinoCommon value types such as Guid, ComponentIndex, Point3d, Vector2d, Line,
 * Plane and Arc go by value or by ref so native code can read or fill them. Every bool, returned
 * or passed, is marshalled as a single byte.
 */
using System;
using System.Runtime.InteropServices;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
  /// <summary>
  /// The entry points of the native constraints SDK that the wrappers call and that are not
  /// declared beside their wrapper classes, with the callbacks it raises for constraint events.
  /// </summary>
  partial class UnsafeNativeMethods
  {
    /// <summary>
    /// Callback shape for an event about one constraint: the document serial number, the handle of
    /// the constraint set and the constraint's own handle. SetConstraintEventWatcherHooks takes
    /// this type twice, once for additions and once for removals. Cdecl here has to match how the
    /// native library calls back, just as it does for the imports below.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ConstraintAddRemProc(uint docSerialNumber, IntPtr pConstraints, IntPtr pConstraint);
    /// <summary>
    /// Callback shape for a changed constraint, carrying both the old and the new constraint handle
    /// beside the set handle, so a handler can compare the two states within one call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ConstraintChangedProc(uint docSerialNumber, IntPtr pConstraints, IntPtr pOldConstraint, IntPtr pNewConstraint);
    /// <summary>
    /// Callback shape for an event about a whole constraint set, carrying only the document serial
    /// number and the set handle. It fills both the added-set and removed-set slots of
    /// SetConstraintEventWatcherHooks.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ConstraintsAddRemProc(uint docSerialNumber, IntPtr pConstraints);
    /// <summary>
    /// Callback shape for a replaced constraint set: old and new set handles, with no single
    /// constraint handle, unlike ConstraintChangedProc.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ConstraintsChangedProc(uint docSerialNumber, IntPtr pOldConstraints, IntPtr pNewConstraints);
    /// <summary>
    /// Widget events carry the constraint Guid rather than a handle. A handler that needs the
    /// constraint object has to resolve it from a set it already holds, for example through
    /// ConstraintsConstraintFromId.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ConstraintWidgetAddRemProc(uint docSerialNumber, Guid constraintId);

    /// <summary>
    /// The getter takes the Vector2d by ref so native code can write into the caller's variable.
    /// The setter also passes it by ref, so both need an assignable local or field, never a
    /// property. Vector2d must stay layout-compatible with the native two-double vector for either
    /// direction to work.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AlignedLengthConstraintGetAlignmentVector(IntPtr pConstraint, ref Vector2d vector);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AlignedLengthConstraintSetAlignmentVector(IntPtr pConstraint, ref Vector2d vector);
    /// <summary>
    /// Returns a handle to the constraint's angle identifier rather than the identifier's contents.
    /// That handle is what AngleIdentifierTypeId and the ArcAngle, LineAngle and ThreePointAngle
    /// identifier accessors take.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr AngleConstraintGetIdentifier(IntPtr pConstraint);
    /// <summary>
    /// The returned Guid is the only thing in this file that tells one angle identifier handle from
    /// another. A caller choosing among the ArcAngleIdentifier, LineAngleIdentifier and
    /// ThreePointAngleIdentifier accessors can branch on it.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid AngleIdentifierTypeId(IntPtr pIdentifier);
    /// <summary>
    /// Getters of this shape pass both Guid and ComponentIndex by ref, and native code fills them
    /// in place. Initialise both before the call, because the void return gives no sign of whether
    /// anything was written.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ArcAngleIdentifierGetArcIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Setters of this shape pass the Guid by value but the ComponentIndex by ref. A C# ref
    /// argument has to be a variable, so a ComponentIndex held in a property must first be copied
    /// to a local. The same pattern repeats for every identifier setter below.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ArcAngleIdentifierSetArcIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Coincident constraints expose exactly two object references, read through the One and Two
    /// getters and written through the matching setters.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CoincidentConstraintGetIdentifierOne(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CoincidentConstraintGetIdentifierTwo(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CoincidentConstraintSetIdentifierOne(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CoincidentConstraintSetIdentifierTwo(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// The one-byte U1 return is needed because default bool marshalling reads a four-byte Win32
    /// BOOL, and a one-byte native bool would leave undefined upper bytes in that read. The
    /// identifier array handle carries the candidate objects, and docSerialNumber says which
    /// document they belong to.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintCanCreateConstraintFromObjRefs(IntPtr pConstraint, uint docSerialNumber, IntPtr pIdentifierArray);
    /// <summary>
    /// Returns the upper end of the dimension's range as a plain double. Together with
    /// ConstraintDimensionMinimum it gives a range a caller can check before calling
    /// ConstraintSetDimensionValue, which returns void and so cannot report a rejected value.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double ConstraintDimensionMaximum(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double ConstraintDimensionMinimum(IntPtr pConstraint);
    /// <summary>
    /// Returns a uint of the same type as every docSerialNumber parameter and callback argument in
    /// this class. A caller can compare it with those values directly.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint ConstraintDocAssociation(IntPtr pConstraint);
    /// <summary>
    /// pPipeline is a raw native pointer with no managed wrapper, so the pipeline it refers to has
    /// to stay alive for the whole call. The constraint handle and document serial number are
    /// passed alongside it.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintDrawPreview(IntPtr pConstraint, uint docSerialNumber, IntPtr pPipeline);
    /// <summary>
    /// Returns a handle distinct from the argument, so setters applied to the result do not go
    /// through the original handle. The same pattern holds for ConstraintsDuplicate,
    /// ConstraintsSketchPlaneObjectDuplicate and the identifier Duplicate calls.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintDuplicate(IntPtr pConstraint);
    /// <summary>
    /// The array handle is an input and the return is void, so the caller supplies an existing
    /// identifier array and reads the results afterwards with IdentifierArrayCount and
    /// IdentifierArrayAt.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintGetAssociatedObjects(IntPtr pConstraint, IntPtr pIdentifierArray);
    /// <summary>
    /// Strings never cross as System.String. The caller passes a handle to a native string object,
    /// which getters such as this one, ConstraintName, ConstraintsGetName and the TypeName calls
    /// write into. ConstraintSetName and ConstraintsSetName take the same kind of handle as input.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintGetDimensionSuffix(IntPtr pConstraint, IntPtr pString);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double ConstraintGetDimensionValue(IntPtr pConstraint);
    /// <summary>
    /// Returns a raw handle to icon data sized by width and height; turning it into a managed image
    /// happens elsewhere. forView is marshalled as one byte to match a native bool parameter.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintGetIcon(IntPtr pConstraint, int width, int height, [MarshalAs(UnmanagedType.U1)] bool forView);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid ConstraintId(IntPtr pConstraint);
    /// <summary>
    /// A caller can test this before reading ConstraintGetDimensionValue, the dimension minimum and
    /// maximum or the dimension suffix.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintIsDimension(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintName(IntPtr pConstraint, IntPtr pString);
    /// <summary>
    /// Identifier lists are edited in place through the list handle that the GetIdentifierList
    /// calls further down return. Add appends a Guid and ComponentIndex pair, and Count gives the
    /// number of entries for index loops from 0 to Count-1.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintObjectIdentifierListAdd(IntPtr pList, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int ConstraintObjectIdentifierListCount(IntPtr pList);
    /// <summary>
    /// The one-byte result is the only way to learn whether the removal at that index happened.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintObjectIdentifierListRemoveAt(IntPtr pList, int index);
    /// <summary>
    /// Only the bool tells whether the ref Guid and ComponentIndex were filled. Initialise both
    /// before calling so that a false result leaves known values in them.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintObjectIdentifierListTryGetAtIndex(IntPtr pList, int index, ref Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Both curves go in as native pointers. paramOnOne and paramOnTwo are ref, so they are the
    /// caller's own variables and native code may write to them. tolerance is passed by value, and
    /// the one-byte bool is the answer.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool Constraints_CurvesAreConnected(IntPtr pCurveOne, IntPtr pCurveTwo, ref double paramOnOne, ref double paramOnTwo, double tolerance);
    /// <summary>
    /// Additional objects are tracked by Guid alone, with no ComponentIndex. Add,
    /// ConstraintsHasAdditionalObject and ConstraintsRemoveAdditionalObject all key on the same id,
    /// and only Has and Remove report a result.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsAddAdditionalObject(IntPtr pConstraints, Guid objectId);
    /// <summary>
    /// Adds by handle and returns void, while ConstraintsRemoveConstraint works by Guid and returns
    /// a bool. A caller wanting to detect a duplicate can ask ConstraintsEquivalentConstraintInSet
    /// first.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsAddConstraint(IntPtr pConstraints, IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsClear(IntPtr pConstraints);
    /// <summary>
    /// Indexes run from 0 to CountConstraints-1. The call returns a raw handle with no success
    /// flag, so range checking falls to the caller.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsConstraintAtIndex(IntPtr pConstraints, int index);
    /// <summary>
    /// Looks a constraint up by its Guid, such as one from ConstraintId or a widget callback, and
    /// returns a raw handle with no separate success flag.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsConstraintFromId(IntPtr pConstraints, Guid constraintId);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint ConstraintsDocSerialNumber(IntPtr pConstraints);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsDuplicate(IntPtr pConstraints);
    /// <summary>
    /// Compares a candidate constraint handle with a set and answers with a one-byte bool.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintsEquivalentConstraintInSet(IntPtr pConstraints, IntPtr pConstraint);
    /// <summary>
    /// Void setter: any limit the native side applies to the value is invisible here.
    /// ConstraintDimensionMinimum and ConstraintDimensionMaximum are the only range information on
    /// the managed side.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintSetDimensionValue(IntPtr pConstraint, double value);
    /// <summary>
    /// Takes a single constraint handle and returns a Guid. Unlike the other Set-prefixed entry
    /// points, it takes no value argument.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid ConstraintSetId(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintSetName(IntPtr pConstraint, IntPtr pString);
    /// <summary>
    /// Both this call and ConstraintsGetAllAssociatedObjects fill a caller-supplied pIds handle
    /// instead of returning a collection. The caller creates the container first and reads it
    /// afterwards.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsGetAdditionalObjects(IntPtr pConstraints, IntPtr pIds);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsGetAllAssociatedObjects(IntPtr pConstraints, IntPtr pIds);
    /// <summary>
    /// The set-level icon takes only width and height. The per-constraint ConstraintGetIcon also
    /// takes the one-byte forView flag.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsGetIcon(IntPtr pConstraints, int width, int height);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsGetName(IntPtr pConstraints, IntPtr pString);
    /// <summary>
    /// Returns the set's solver handle, which the ConstraintsSolver-prefixed calls further down
    /// take as pSolver.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsGetSolver(IntPtr pConstraints);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintsHasAdditionalObject(IntPtr pConstraints, Guid objectId);
    /// <summary>
    /// Takes the requested visibility as a one-byte bool and returns a one-byte result.
    /// ConstraintSupportsWidget and ConstraintWidgetIsShown give the surrounding state for the same
    /// constraint handle.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintShowWidget(IntPtr pConstraint, [MarshalAs(UnmanagedType.U1)] bool show);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid ConstraintsId(IntPtr pConstraints);
    /// <summary>
    /// Returns an int index for a constraint Guid. Keep it within 0 to CountConstraints-1 before
    /// passing it to ConstraintsConstraintAtIndex or ConstraintsSwapPositions, since this file
    /// gives no sentinel for a missing id.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int ConstraintsIndexOfConstraint(IntPtr pConstraints, Guid constraintId);
    /// <summary>
    /// Acts on the set in place through its handle and returns nothing.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsMakeUnique(IntPtr pConstraints);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintsRemoveAdditionalObject(IntPtr pConstraints, Guid objectId);
    /// <summary>
    /// Removal is by Guid and reports through the one-byte bool. ConstraintsReplaceConstraint
    /// instead takes a full constraint handle and names no id parameter.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintsRemoveConstraint(IntPtr pConstraints, Guid constraintId);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintsReplaceConstraint(IntPtr pConstraints, IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsSetName(IntPtr pConstraints, IntPtr pString);
    /// <summary>
    /// Takes a sketch plane object and a document serial number and returns a uint. That uint has
    /// the same type as the runtimeSerialNumber that ConstraintsSketchPlaneLookup takes and that
    /// ConstraintsSketchPlaneRuntimeSerial returns.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint ConstraintsSketchPlaneCommit(IntPtr pSketchPlaneObject, uint docSerialNumber);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid ConstraintsSketchPlaneGetId(IntPtr pSketchPlaneObject);
    /// <summary>
    /// Returns the handle of the constraint set attached to a sketch plane object.
    /// ConstraintsSketchPlaneSetSketchConstraints takes a set handle in the other direction.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsSketchPlaneGetSketchConstraints(IntPtr pSketchPlaneObject);
    /// <summary>
    /// Resolves a sketch plane object from a document serial number plus a runtime serial number.
    /// FindAllSketchPlaneObjects can supply those runtime serial numbers for one document.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsSketchPlaneLookup(uint docSerialNumber, uint runtimeSerialNumber);
    /// <summary>
    /// Three finders locate a sketch plane object in a document by a different Guid each: a
    /// constrained object, a single constraint, or a constraint set.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsSketchPlaneObject_FindForConstrainedObject(uint docSerialNumber, Guid objectId);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsSketchPlaneObject_FindForConstraint(uint docSerialNumber, Guid constraintId);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsSketchPlaneObject_FindForConstraints(uint docSerialNumber, Guid constraintsId);
    /// <summary>
    /// Answers with a one-byte bool whether a handle is a sketch plane object, so a handle from
    /// elsewhere can be checked before the ConstraintsSketchPlane calls are used on it.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintsSketchPlaneObject_IsSketchPlaneObject(IntPtr pSketchPlaneObject);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ConstraintsSketchPlaneObjectDuplicate(IntPtr pSketchPlaneObject);
    /// <summary>
    /// The plane travels as a native surface pointer. The getter writes into a surface the caller
    /// already owns, and the setter reads from one.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsSketchPlaneObjectGetSketchPlane(IntPtr pSketchPlaneObject, IntPtr pPlaneSurface);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsSketchPlaneObjectSetSketchPlane(IntPtr pSketchPlaneObject, IntPtr pPlaneSurface);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint ConstraintsSketchPlaneRuntimeSerial(IntPtr pSketchPlaneObject);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsSketchPlaneSetSketchConstraints(IntPtr pSketchPlaneObject, IntPtr pConstraints);
    /// <summary>
    /// Fills a caller-supplied pIds container with the goal ids the solver holds for one constraint
    /// Guid, and returns void.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsSolverGoalIdsForConstraint(IntPtr pSolver, Guid constraintId, IntPtr pIds);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid ConstraintsSolverPhysicalSystemId(IntPtr pSolver);
    /// <summary>
    /// ReplaceAll and Solve on this solver family return void. Only the IConstraintsSolver-prefixed
    /// calls below report success, and each family has its own delete entry point.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsSolverReplaceAll(IntPtr pSolver);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsSolverSolve(IntPtr pSolver);
    /// <summary>
    /// Swaps two positions inside a set and reports with a one-byte bool.
    /// ConstraintsIndexOfConstraint converts constraint Guids into the int positions this call
    /// takes.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintsSwapPositions(IntPtr pConstraints, int first, int second);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid ConstraintsTypeId(IntPtr pConstraints);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsTypeName(IntPtr pConstraints, IntPtr pString);
    /// <summary>
    /// Rewrites references inside the set from oldObjectId to newObjectId through the set handle,
    /// with no result.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintsUpdateObjectId(IntPtr pConstraints, Guid oldObjectId, Guid newObjectId);
    /// <summary>
    /// One-byte bool result, like every bool return in this class.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintSupportsWidget(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid ConstraintTypeId(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ConstraintTypeName(IntPtr pConstraint, IntPtr pString);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ConstraintWidgetIsShown(IntPtr pConstraint);
    /// <summary>
    /// Gives the upper bound for ConstraintsConstraintAtIndex: valid indexes are 0 to the count
    /// minus 1, so a count of 0 leaves no index to read.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int CountConstraints(IntPtr pConstraints);
    /// <summary>
    /// Every Create entry point up to CreateThreePointAngleIdentifier except
    /// CreateNewConstraintsSolver takes no arguments and returns only a handle. The new object's
    /// references are then set through the matching setters, for example CreateCoincidentConstraint
    /// followed by CoincidentConstraintSetIdentifierOne and CoincidentConstraintSetIdentifierTwo.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateAlignedLengthConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateArcAngleIdentifier();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateCoincidentConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateConstraintsSketchPlaneObject();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateCurveLineIdentifier();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateEqualAngleConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateEqualLengthConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateEqualRadiusConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateHorizontalConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateLengthConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateLengthRatioConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateLineAngleIdentifier();
    /// <summary>
    /// Unlike the other Create calls, this one needs a document serial number and a constraint set
    /// handle up front.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateNewConstraintsSolver(uint docSerialNumber, IntPtr pConstraints);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateOffsetConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateOnLineConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateParallelConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreatePerpendicularConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreatePointAlongCurveConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreatePointOnCurveConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreatePointPointLineIdentifier();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateSketchConstraints();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateTangentArcConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateThreePointAngleIdentifier();
    /// <summary>
    /// Takes a handle from CRhinoAppConstraintsSettings_New. No other settings entry point takes
    /// the place of this call for such a handle.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CRhinoAppConstraintsSettings_Delete(IntPtr pSettings);
    /// <summary>
    /// Each settings getter and setter picks its value with the int which. The valid numbers are
    /// not defined in this class.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool CRhinoAppConstraintsSettings_GetBool(IntPtr pSettings, int which);
    /// <summary>
    /// A colour crosses as a single int, both here and in CRhinoAppConstraintsSettings_SetColor,
    /// where the parameter is named argb.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int CRhinoAppConstraintsSettings_GetColor(IntPtr pSettings, int which);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double CRhinoAppConstraintsSettings_GetDouble(IntPtr pSettings, int which);
    /// <summary>
    /// The one-byte current flag is the only input, and the result is the handle the Get, Set and
    /// Delete settings calls take.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CRhinoAppConstraintsSettings_New([MarshalAs(UnmanagedType.U1)] bool current);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CRhinoAppConstraintsSettings_SetBool(IntPtr pSettings, int which, [MarshalAs(UnmanagedType.U1)] bool value);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CRhinoAppConstraintsSettings_SetColor(IntPtr pSettings, int which, int argb);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CRhinoAppConstraintsSettings_SetDouble(IntPtr pSettings, int which, double value);
    /// <summary>
    /// Takes a native object pointer and returns its runtime serial number as a uint.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint CRhinoObject_RuntimeSN(IntPtr pRhinoObject);
    /// <summary>
    /// Takes a native polycurve pointer and a ComponentIndex by ref and returns a raw curve
    /// pointer.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CurveFromPolyCurveComponentIndex(IntPtr pPolyCurve, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CurveLineIdentifierGetLineIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CurveLineIdentifierSetLineIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Two delete entry points exist for the two solver families, DeleteConstraintsSolver and
    /// DeleteIConstraintsSolver. A handle goes to the one that matches the calls it was used with.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void DeleteConstraintsSolver(IntPtr pSolver);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void DeleteIConstraintsSolver(IntPtr pSolver);
    /// <summary>
    /// Takes a handle from NewIdentifierArray. Any array passed to ConstraintGetAssociatedObjects
    /// or ConstraintCanCreateConstraintFromObjRefs comes from that constructor.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void DeleteIdentifierArray(IntPtr pArray);
    /// <summary>
    /// Copies an angle identifier handle, and DuplicateLineIdentifier does the same for line
    /// identifiers. The copy can then go through the identifier setters without acting on the
    /// source handle.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr DuplicateAngleIdentifier(IntPtr pIdentifier);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr DuplicateLineIdentifier(IntPtr pIdentifier);
    /// <summary>
    /// Equal-angle constraints hold two angles with two identifiers each, reached through four
    /// getters and four setters named AngleOne/AngleTwo and IdentifierOne/IdentifierTwo.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintGetAngleOneIdentifierOne(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintGetAngleOneIdentifierTwo(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintGetAngleTwoIdentifierOne(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintGetAngleTwoIdentifierTwo(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintSetAngleOneIdentifierOne(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintSetAngleOneIdentifierTwo(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintSetAngleTwoIdentifierOne(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void EqualAngleConstraintSetAngleTwoIdentifierTwo(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Returns an identifier list handle that the ConstraintObjectIdentifierList calls edit or
    /// read. Both variants of this getter have the same signature.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr EqualRadiusConstraintGetIdentifierList(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr EqualRadiusConstraintGetIdentifierListConst(IntPtr pConstraint);
    /// <summary>
    /// Fills a caller-supplied container with runtime serial numbers. Each of them, paired with the
    /// same docSerialNumber, can be passed to ConstraintsSketchPlaneLookup to get a handle back.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void FindAllSketchPlaneObjects(uint docSerialNumber, IntPtr pRuntimeSerialNumbers);
    /// <summary>
    /// All four geometry structs go by ref, including the input lines and plane, so each argument
    /// must be an assignable variable whose layout matches the native struct. The result comes back
    /// in arc, and its validity is reported by the one-byte bool.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool GetArc(ref Line lineOne, ref Line lineTwo, ref Plane plane, ref Arc arc, double tolerance);
    /// <summary>
    /// Like the other GetIdentifierList calls, these return list handles rather than copies, and
    /// the list calls above work on them.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr GetCollinearIdentifierList(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr GetCollinearIdentifierListConst(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr GetEqualLengthIdentifierListConst(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr HorizontalConstraintGetIdentifierList(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr HorizontalConstraintGetIdentifierListConst(IntPtr pConstraint);
    /// <summary>
    /// The solver steps in this family each return a one-byte bool: setup for a document, solve,
    /// draw a preview through a native pipeline pointer, and commit to a document. A caller
    /// chaining them can stop at the first false.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IConstraintsSolverCommitSolutionToDocument(IntPtr pSolver, uint docSerialNumber);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IConstraintsSolverDrawSolutionPreview(IntPtr pSolver, IntPtr pPipeline);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IConstraintsSolverSetup(IntPtr pSolver, uint docSerialNumber);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IConstraintsSolverSolve(IntPtr pSolver);
    /// <summary>
    /// Appends a Guid and ComponentIndex pair to an array. ComponentIndex goes by ref, so the
    /// caller passes a local.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void IdentifierArrayAppend(IntPtr pArray, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Returns void with no success flag, unlike ConstraintObjectIdentifierListTryGetAtIndex. The
    /// index has to be kept within 0 to IdentifierArrayCount-1 on the managed side before the call.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void IdentifierArrayAt(IntPtr pArray, int index, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int IdentifierArrayCount(IntPtr pArray);
    /// <summary>
    /// Length constraints hold their line reference as an identifier handle rather than a Guid and
    /// ComponentIndex pair. The getter and setter exchange that handle, and
    /// LengthConstraintGetTargetLength and LengthConstraintSetTargetLength carry the length as a
    /// double.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr LengthConstraintGetLineIdentifier(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double LengthConstraintGetTargetLength(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LengthConstraintSetLineIdentifier(IntPtr pConstraint, IntPtr pIdentifier);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LengthConstraintSetTargetLength(IntPtr pConstraint, double value);
    /// <summary>
    /// Length-ratio constraints reference two objects through the One and Two accessors and keep
    /// the ratio as a double with its own getter and setter.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LengthRatioConstraintGetIdentifierOne(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LengthRatioConstraintGetIdentifierTwo(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double LengthRatioConstraintGetLengthRatio(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LengthRatioConstraintSetIdentifierOne(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LengthRatioConstraintSetIdentifierTwo(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LengthRatioConstraintSetLengthRatio(IntPtr pConstraint, double value);
    /// <summary>
    /// Line-angle identifiers are addressed through an identifier handle rather than a constraint
    /// handle, with one accessor pair for each line.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LineAngleIdentifierGetLineOneIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LineAngleIdentifierGetLineTwoIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LineAngleIdentifierSetLineOneIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void LineAngleIdentifierSetLineTwoIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Returns the Guid type of a line identifier handle, the line counterpart of
    /// AngleIdentifierTypeId.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern Guid LineIdentifierTypeId(IntPtr pIdentifier);
    /// <summary>
    /// Returns the array handle that IdentifierArrayAppend, IdentifierArrayAt, IdentifierArrayCount
    /// and DeleteIdentifierArray take.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr NewIdentifierArray();
    /// <summary>
    /// Offset constraints reference two objects and carry the offset distance as a double through
    /// its own getter and setter.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OffsetConstraintGetIdentifierOne(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OffsetConstraintGetIdentifierTwo(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double OffsetConstraintGetOffsetDistance(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OffsetConstraintSetIdentifierOne(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OffsetConstraintSetIdentifierTwo(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OffsetConstraintSetOffsetDistance(IntPtr pConstraint, double value);
    /// <summary>
    /// The On-line getters fill a Point3d by ref, while OnLineConstraintSetStartPoint and
    /// OnLineConstraintSetEndPoint take a Point2d by value. Writing back a point that was read
    /// means building a Point2d from its X and Y, which drops the Z value.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OnLineConstraintGetEndPoint(IntPtr pConstraint, ref Point3d point);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OnLineConstraintGetIdentifier(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OnLineConstraintGetStartPoint(IntPtr pConstraint, ref Point3d point);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OnLineConstraintSetEndPoint(IntPtr pConstraint, Point2d point);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OnLineConstraintSetIdentifier(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void OnLineConstraintSetStartPoint(IntPtr pConstraint, Point2d point);
    /// <summary>
    /// The parallel constraint's reference list is exposed only as identifier list handles, edited
    /// and read through the ConstraintObjectIdentifierList calls.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ParallelConstraintGetIdentifierList(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ParallelConstraintGetIdentifierListConst(IntPtr pConstraint);
    /// <summary>
    /// Perpendicular constraints hold exactly two references, read and written through the One and
    /// Two accessors.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PerpendicularConstraintGetIdentifierOne(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PerpendicularConstraintGetIdentifierTwo(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PerpendicularConstraintSetIdentifierOne(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PerpendicularConstraintSetIdentifierTwo(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// The line parameter is a plain double read and written through the constraint handle.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double PointAlongCurveConstraintGetLineParameter(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointAlongCurveConstraintSetLineParameter(IntPtr pConstraint, double value);
    /// <summary>
    /// Point-on-curve constraints keep separate curve and point references, each with its own
    /// getter and setter.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointOnCurveConstraintGetCurveIdentifier(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointOnCurveConstraintGetPointIdentifier(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointOnCurveConstraintSetCurveIdentifier(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointOnCurveConstraintSetPointIdentifier(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Point-point line identifiers are built from two point references set through this identifier
    /// handle, not through a constraint handle.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointPointLineIdentifierGetPointOneIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointPointLineIdentifierGetPointTwoIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointPointLineIdentifierSetPointOneIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PointPointLineIdentifierSetPointTwoIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// The eight delegates are positional: added, removed and changed constraint; added, removed
    /// and changed set; widget added and removed. A delegate instance handed here has to stay
    /// referenced from managed code as long as native code may call it, because the marshaller does
    /// not keep it alive. If the delegate is collected, the native call jumps into a freed thunk.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void SetConstraintEventWatcherHooks(ConstraintAddRemProc constraintAddedProc, ConstraintAddRemProc constraintRemovedProc, ConstraintChangedProc constraintChangedProc, ConstraintsAddRemProc constraintsAddedProc, ConstraintsAddRemProc constraintsRemovedProc, ConstraintsChangedProc constraintsChangedProc, ConstraintWidgetAddRemProc constraintWidgetAddedProc, ConstraintWidgetAddRemProc constraintWidgetRemovedProc);
    /// <summary>
    /// Fills the caller's Plane through a ref argument, so the variable has to be assignable and
    /// Plane's layout has to match the native plane.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void SketchConstraintsGetSketchPlane(IntPtr pConstraints, ref Plane plane);
    /// <summary>
    /// Tangent-arc constraints pair an arc reference with an arc-or-line reference, and each side
    /// keeps its own tangency parameter as a double.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TangentArcConstraintGetArcIdentifier(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TangentArcConstraintGetArcOrLineIdentifier(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double TangentArcConstraintGetArcOrLineTangencyParameter(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double TangentArcConstraintGetArcTangencyParameter(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TangentArcConstraintSetArcIdentifier(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TangentArcConstraintSetArcOrLineIdentifier(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TangentArcConstraintSetArcOrLineTangencyParameter(IntPtr pConstraint, double value);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TangentArcConstraintSetArcTangencyParameter(IntPtr pConstraint, double value);
    /// <summary>
    /// Three-point angle identifiers hold start, center and end point references, each with its own
    /// getter and setter on the identifier handle.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ThreePointAngleIdentifierGetCenterPointIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ThreePointAngleIdentifierGetEndPointIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ThreePointAngleIdentifierGetStartPointIdentifier(IntPtr pIdentifier, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ThreePointAngleIdentifierSetCenterPointIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ThreePointAngleIdentifierSetEndPointIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ThreePointAngleIdentifierSetStartPointIdentifier(IntPtr pIdentifier, Guid id, ref ComponentIndex componentIndex);
    /// <summary>
    /// Returns void, so whatever it produces can only be seen through the pPoints container the
    /// caller passes in. The curve pointer and the tolerance are inputs only.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TryGetCurveParticlePoints(IntPtr pCurve, IntPtr pPoints, double tolerance);
  }
}
