/* Stand-in for ConstraintsSDK, the native sketch-constraints library of part 043 (not in the
 * repository). Every entry point takes the signature the part's P/Invoke declarations give
 * (043_ConstraintsUI/src/ConstraintsSDK) and answers with its failure or empty value: no object is
 * created (a null pointer), a query finds nothing (0, false, an empty id, -1 for an index), a
 * setter keeps nothing, no event hook is kept, and the solver neither sets up nor solves. The
 * plug-in then loads, and its commands run their own code until they need a constraint or the
 * solver, where they take their own failure paths.
 * Build: gcc -shared -fPIC -o libConstraintsSDK.so ConstraintsSDK.c */

typedef struct { unsigned int a; unsigned short b, c; unsigned char d[8]; } guid_t;
typedef struct { int type; int index; } component_index_t;
typedef struct { double x, y; } point2d_t;
typedef struct point3d point3d_t; /* passed by reference only, never read */
typedef struct line line_t;
typedef struct plane plane_t;
typedef struct arc arc_t;
typedef void (*constraint_add_rem_proc)(unsigned int docSerialNumber, void *pConstraints, void *pConstraint);
typedef void (*constraint_changed_proc)(unsigned int docSerialNumber, void *pConstraints, void *pOldConstraint,
                                        void *pNewConstraint);
typedef void (*constraints_add_rem_proc)(unsigned int docSerialNumber, void *pConstraints);
typedef void (*constraints_changed_proc)(unsigned int docSerialNumber, void *pOldConstraints, void *pNewConstraints);
typedef void (*constraint_widget_add_rem_proc)(unsigned int docSerialNumber, guid_t constraintId);

static const guid_t no_id;

void AlignedLengthConstraintGetAlignmentVector(void *pConstraint, point2d_t *vector) { }
void AlignedLengthConstraintSetAlignmentVector(void *pConstraint, point2d_t *vector) { }
void AnchorConstraintGetAnchorPoint(void *pConstraint, point3d_t *point) { }
void AnchorConstraintGetIdentifier(void *pConstraint, guid_t *id, component_index_t *componentIndex) { }
void AnchorConstraintSetAnchorPoint(void *pConstraint, point2d_t point) { }
void AnchorConstraintSetIdentifier(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
void *AngleConstraintGetIdentifier(void *pConstraint) { return 0; }
double AngleConstraintGetTargetAngle(void *pConstraint) { return 0; }
void AngleConstraintSetIdentifier(void *pConstraint, void *pIdentifier) { }
void AngleConstraintSetTargetAngle(void *pConstraint, double targetAngle) { }
guid_t AngleIdentifierTypeId(void *pIdentifier) { return no_id; }
void ArcAngleIdentifierGetArcIdentifier(void *pIdentifier, guid_t *id, component_index_t *componentIndex) { }
void ArcAngleIdentifierSetArcIdentifier(void *pIdentifier, guid_t id, component_index_t *componentIndex) { }
void CoincidentConstraintGetIdentifierOne(void *pConstraint, guid_t *id,
                                          component_index_t *componentIndex) { }
void CoincidentConstraintGetIdentifierTwo(void *pConstraint, guid_t *id,
                                          component_index_t *componentIndex) { }
void CoincidentConstraintSetIdentifierOne(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
void CoincidentConstraintSetIdentifierTwo(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
unsigned char ConstraintCanCreateConstraintFromObjRefs(void *pConstraint, unsigned int docSerialNumber,
                                                       void *pIdentifierArray) { return 0; }
double ConstraintDimensionMaximum(void *pConstraint) { return 0; }
double ConstraintDimensionMinimum(void *pConstraint) { return 0; }
unsigned int ConstraintDocAssociation(void *pConstraint) { return 0; }
void ConstraintDrawPreview(void *pConstraint, unsigned int docSerialNumber, void *pPipeline) { }
void *ConstraintDuplicate(void *pConstraint) { return 0; }
void ConstraintGetAssociatedObjects(void *pConstraint, void *pIdentifierArray) { }
void ConstraintGetDimensionSuffix(void *pConstraint, void *pString) { }
double ConstraintGetDimensionValue(void *pConstraint) { return 0; }
void *ConstraintGetIcon(void *pConstraint, int width, int height, unsigned char forView) { return 0; }
guid_t ConstraintId(void *pConstraint) { return no_id; }
unsigned char ConstraintIsDimension(void *pConstraint) { return 0; }
void ConstraintName(void *pConstraint, void *pString) { }
void ConstraintObjectIdentifierListAdd(void *pList, guid_t id, component_index_t *componentIndex) { }
int ConstraintObjectIdentifierListCount(void *pList) { return 0; }
unsigned char ConstraintObjectIdentifierListRemoveAt(void *pList, int index) { return 0; }
unsigned char ConstraintObjectIdentifierListTryGetAtIndex(void *pList, int index, guid_t *id,
                                                          component_index_t *componentIndex) { return 0; }
unsigned char Constraints_CurvesAreConnected(void *pCurveOne, void *pCurveTwo, double *paramOnOne,
                                             double *paramOnTwo, double tolerance) { return 0; }
void ConstraintsAddAdditionalObject(void *pConstraints, guid_t objectId) { }
void ConstraintsAddConstraint(void *pConstraints, void *pConstraint) { }
void ConstraintsClear(void *pConstraints) { }
void *ConstraintsConstraintAtIndex(void *pConstraints, int index) { return 0; }
void *ConstraintsConstraintFromId(void *pConstraints, guid_t constraintId) { return 0; }
unsigned int ConstraintsDocSerialNumber(void *pConstraints) { return 0; }
void *ConstraintsDuplicate(void *pConstraints) { return 0; }
unsigned char ConstraintsEquivalentConstraintInSet(void *pConstraints, void *pConstraint) { return 0; }
void ConstraintSetDimensionValue(void *pConstraint, double value) { }
guid_t ConstraintSetId(void *pConstraint) { return no_id; }
void ConstraintSetName(void *pConstraint, void *pString) { }
void ConstraintsGetAdditionalObjects(void *pConstraints, void *pIds) { }
void ConstraintsGetAllAssociatedObjects(void *pConstraints, void *pIds) { }
void *ConstraintsGetIcon(void *pConstraints, int width, int height) { return 0; }
void ConstraintsGetName(void *pConstraints, void *pString) { }
void *ConstraintsGetSolver(void *pConstraints) { return 0; }
unsigned char ConstraintsHasAdditionalObject(void *pConstraints, guid_t objectId) { return 0; }
unsigned char ConstraintShowWidget(void *pConstraint, unsigned char show) { return 0; }
guid_t ConstraintsId(void *pConstraints) { return no_id; }
int ConstraintsIndexOfConstraint(void *pConstraints, guid_t constraintId) { return -1; }
void ConstraintsMakeUnique(void *pConstraints) { }
unsigned char ConstraintsRemoveAdditionalObject(void *pConstraints, guid_t objectId) { return 0; }
unsigned char ConstraintsRemoveConstraint(void *pConstraints, guid_t constraintId) { return 0; }
unsigned char ConstraintsReplaceConstraint(void *pConstraints, void *pConstraint) { return 0; }
void ConstraintsSetName(void *pConstraints, void *pString) { }
unsigned int ConstraintsSketchPlaneCommit(void *pSketchPlaneObject,
                                          unsigned int docSerialNumber) { return 0; }
guid_t ConstraintsSketchPlaneGetId(void *pSketchPlaneObject) { return no_id; }
void *ConstraintsSketchPlaneGetSketchConstraints(void *pSketchPlaneObject) { return 0; }
void *ConstraintsSketchPlaneLookup(unsigned int docSerialNumber,
                                   unsigned int runtimeSerialNumber) { return 0; }
void *ConstraintsSketchPlaneObject_FindForConstrainedObject(unsigned int docSerialNumber,
                                                            guid_t objectId) { return 0; }
void *ConstraintsSketchPlaneObject_FindForConstraint(unsigned int docSerialNumber,
                                                     guid_t constraintId) { return 0; }
void *ConstraintsSketchPlaneObject_FindForConstraints(unsigned int docSerialNumber,
                                                      guid_t constraintsId) { return 0; }
unsigned char ConstraintsSketchPlaneObject_IsSketchPlaneObject(void *pSketchPlaneObject) { return 0; }
void *ConstraintsSketchPlaneObjectDuplicate(void *pSketchPlaneObject) { return 0; }
void ConstraintsSketchPlaneObjectGetSketchPlane(void *pSketchPlaneObject, void *pPlaneSurface) { }
void ConstraintsSketchPlaneObjectSetSketchPlane(void *pSketchPlaneObject, void *pPlaneSurface) { }
unsigned int ConstraintsSketchPlaneRuntimeSerial(void *pSketchPlaneObject) { return 0; }
void ConstraintsSketchPlaneSetSketchConstraints(void *pSketchPlaneObject, void *pConstraints) { }
void ConstraintsSolverGoalIdsForConstraint(void *pSolver, guid_t constraintId, void *pIds) { }
guid_t ConstraintsSolverPhysicalSystemId(void *pSolver) { return no_id; }
void ConstraintsSolverReplaceAll(void *pSolver) { }
void ConstraintsSolverSolve(void *pSolver) { }
unsigned char ConstraintsSwapPositions(void *pConstraints, int first, int second) { return 0; }
guid_t ConstraintsTypeId(void *pConstraints) { return no_id; }
void ConstraintsTypeName(void *pConstraints, void *pString) { }
void ConstraintsUpdateObjectId(void *pConstraints, guid_t oldObjectId, guid_t newObjectId) { }
unsigned char ConstraintSupportsWidget(void *pConstraint) { return 0; }
guid_t ConstraintTypeId(void *pConstraint) { return no_id; }
void ConstraintTypeName(void *pConstraint, void *pString) { }
unsigned char ConstraintWidgetIsShown(void *pConstraint) { return 0; }
int CountConstraints(void *pConstraints) { return 0; }
void *CreateAlignedLengthConstraint(void) { return 0; }
void *CreateAnchorConstraint(void) { return 0; }
void *CreateAngleConstraint(void) { return 0; }
void *CreateArcAngleIdentifier(void) { return 0; }
void *CreateCoincidentConstraint(void) { return 0; }
void *CreateCollinearConstraint(void) { return 0; }
void *CreateConstraintsSketchPlaneObject(void) { return 0; }
void *CreateCurveLineIdentifier(void) { return 0; }
void *CreateEqualAngleConstraint(void) { return 0; }
void *CreateEqualLengthConstraint(void) { return 0; }
void *CreateEqualRadiusConstraint(void) { return 0; }
void *CreateHorizontalConstraint(void) { return 0; }
void *CreateLengthConstraint(void) { return 0; }
void *CreateLengthRatioConstraint(void) { return 0; }
void *CreateLineAngleIdentifier(void) { return 0; }
void *CreateNewConstraintsSolver(unsigned int docSerialNumber, void *pConstraints) { return 0; }
void *CreateOffsetConstraint(void) { return 0; }
void *CreateOnLineConstraint(void) { return 0; }
void *CreateParallelConstraint(void) { return 0; }
void *CreatePerpendicularConstraint(void) { return 0; }
void *CreatePointAlongCurveConstraint(void) { return 0; }
void *CreatePointOnCurveConstraint(void) { return 0; }
void *CreatePointPointLineIdentifier(void) { return 0; }
void *CreateRadiusConstraint(void) { return 0; }
void *CreateSketchConstraints(void) { return 0; }
void *CreateTangentArcConstraint(void) { return 0; }
void *CreateThreePointAngleIdentifier(void) { return 0; }
void *CreateVerticalConstraint(void) { return 0; }
void CRhinoAppConstraintsSettings_Delete(void *pSettings) { }
unsigned char CRhinoAppConstraintsSettings_GetBool(void *pSettings, int which) { return 0; }
int CRhinoAppConstraintsSettings_GetColor(void *pSettings, int which) { return 0; }
double CRhinoAppConstraintsSettings_GetDouble(void *pSettings, int which) { return 0; }
void *CRhinoAppConstraintsSettings_New(unsigned char current) { return 0; }
void CRhinoAppConstraintsSettings_SetBool(void *pSettings, int which, unsigned char value) { }
void CRhinoAppConstraintsSettings_SetColor(void *pSettings, int which, int argb) { }
void CRhinoAppConstraintsSettings_SetDouble(void *pSettings, int which, double value) { }
unsigned int CRhinoObject_RuntimeSN(void *pRhinoObject) { return 0; }
void *CurveFromPolyCurveComponentIndex(void *pPolyCurve, component_index_t *componentIndex) { return 0; }
void CurveLineIdentifierGetLineIdentifier(void *pIdentifier, guid_t *id,
                                          component_index_t *componentIndex) { }
void CurveLineIdentifierSetLineIdentifier(void *pIdentifier, guid_t id, component_index_t *componentIndex) { }
void DeleteConstraintsSolver(void *pSolver) { }
void DeleteIConstraintsSolver(void *pSolver) { }
void DeleteIdentifierArray(void *pArray) { }
void *DuplicateAngleIdentifier(void *pIdentifier) { return 0; }
void *DuplicateLineIdentifier(void *pIdentifier) { return 0; }
void EqualAngleConstraintGetAngleOneIdentifierOne(void *pConstraint, guid_t *id,
                                                  component_index_t *componentIndex) { }
void EqualAngleConstraintGetAngleOneIdentifierTwo(void *pConstraint, guid_t *id,
                                                  component_index_t *componentIndex) { }
void EqualAngleConstraintGetAngleTwoIdentifierOne(void *pConstraint, guid_t *id,
                                                  component_index_t *componentIndex) { }
void EqualAngleConstraintGetAngleTwoIdentifierTwo(void *pConstraint, guid_t *id,
                                                  component_index_t *componentIndex) { }
void EqualAngleConstraintSetAngleOneIdentifierOne(void *pConstraint, guid_t id,
                                                  component_index_t *componentIndex) { }
void EqualAngleConstraintSetAngleOneIdentifierTwo(void *pConstraint, guid_t id,
                                                  component_index_t *componentIndex) { }
void EqualAngleConstraintSetAngleTwoIdentifierOne(void *pConstraint, guid_t id,
                                                  component_index_t *componentIndex) { }
void EqualAngleConstraintSetAngleTwoIdentifierTwo(void *pConstraint, guid_t id,
                                                  component_index_t *componentIndex) { }
void *EqualRadiusConstraintGetIdentifierList(void *pConstraint) { return 0; }
void *EqualRadiusConstraintGetIdentifierListConst(void *pConstraint) { return 0; }
void FindAllSketchPlaneObjects(unsigned int docSerialNumber, void *pRuntimeSerialNumbers) { }
unsigned char GetArc(line_t *lineOne, line_t *lineTwo, plane_t *plane, arc_t *arc,
                     double tolerance) { return 0; }
void *GetCollinearIdentifierList(void *pConstraint) { return 0; }
void *GetCollinearIdentifierListConst(void *pConstraint) { return 0; }
void *GetEqualLengthIdentifierListConst(void *pConstraint) { return 0; }
void *HorizontalConstraintGetIdentifierList(void *pConstraint) { return 0; }
void *HorizontalConstraintGetIdentifierListConst(void *pConstraint) { return 0; }
unsigned char IConstraintsSolverCommitSolutionToDocument(void *pSolver,
                                                         unsigned int docSerialNumber) { return 0; }
unsigned char IConstraintsSolverDrawSolutionPreview(void *pSolver, void *pPipeline) { return 0; }
unsigned char IConstraintsSolverSetup(void *pSolver, unsigned int docSerialNumber) { return 0; }
unsigned char IConstraintsSolverSolve(void *pSolver) { return 0; }
void IdentifierArrayAppend(void *pArray, guid_t id, component_index_t *componentIndex) { }
void IdentifierArrayAt(void *pArray, int index, guid_t *id, component_index_t *componentIndex) { }
int IdentifierArrayCount(void *pArray) { return 0; }
void *LengthConstraintGetLineIdentifier(void *pConstraint) { return 0; }
double LengthConstraintGetTargetLength(void *pConstraint) { return 0; }
void LengthConstraintSetLineIdentifier(void *pConstraint, void *pIdentifier) { }
void LengthConstraintSetTargetLength(void *pConstraint, double value) { }
void LengthRatioConstraintGetIdentifierOne(void *pConstraint, guid_t *id,
                                           component_index_t *componentIndex) { }
void LengthRatioConstraintGetIdentifierTwo(void *pConstraint, guid_t *id,
                                           component_index_t *componentIndex) { }
double LengthRatioConstraintGetLengthRatio(void *pConstraint) { return 0; }
void LengthRatioConstraintSetIdentifierOne(void *pConstraint, guid_t id,
                                           component_index_t *componentIndex) { }
void LengthRatioConstraintSetIdentifierTwo(void *pConstraint, guid_t id,
                                           component_index_t *componentIndex) { }
void LengthRatioConstraintSetLengthRatio(void *pConstraint, double value) { }
void LineAngleIdentifierGetLineOneIdentifier(void *pIdentifier, guid_t *id,
                                             component_index_t *componentIndex) { }
void LineAngleIdentifierGetLineTwoIdentifier(void *pIdentifier, guid_t *id,
                                             component_index_t *componentIndex) { }
void LineAngleIdentifierSetLineOneIdentifier(void *pIdentifier, guid_t id,
                                             component_index_t *componentIndex) { }
void LineAngleIdentifierSetLineTwoIdentifier(void *pIdentifier, guid_t id,
                                             component_index_t *componentIndex) { }
guid_t LineIdentifierTypeId(void *pIdentifier) { return no_id; }
void *NewIdentifierArray(void) { return 0; }
void OffsetConstraintGetIdentifierOne(void *pConstraint, guid_t *id, component_index_t *componentIndex) { }
void OffsetConstraintGetIdentifierTwo(void *pConstraint, guid_t *id, component_index_t *componentIndex) { }
double OffsetConstraintGetOffsetDistance(void *pConstraint) { return 0; }
void OffsetConstraintSetIdentifierOne(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
void OffsetConstraintSetIdentifierTwo(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
void OffsetConstraintSetOffsetDistance(void *pConstraint, double value) { }
void OnLineConstraintGetEndPoint(void *pConstraint, point3d_t *point) { }
void OnLineConstraintGetIdentifier(void *pConstraint, guid_t *id, component_index_t *componentIndex) { }
void OnLineConstraintGetStartPoint(void *pConstraint, point3d_t *point) { }
void OnLineConstraintSetEndPoint(void *pConstraint, point2d_t point) { }
void OnLineConstraintSetIdentifier(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
void OnLineConstraintSetStartPoint(void *pConstraint, point2d_t point) { }
void *ParallelConstraintGetIdentifierList(void *pConstraint) { return 0; }
void *ParallelConstraintGetIdentifierListConst(void *pConstraint) { return 0; }
void PerpendicularConstraintGetIdentifierOne(void *pConstraint, guid_t *id,
                                             component_index_t *componentIndex) { }
void PerpendicularConstraintGetIdentifierTwo(void *pConstraint, guid_t *id,
                                             component_index_t *componentIndex) { }
void PerpendicularConstraintSetIdentifierOne(void *pConstraint, guid_t id,
                                             component_index_t *componentIndex) { }
void PerpendicularConstraintSetIdentifierTwo(void *pConstraint, guid_t id,
                                             component_index_t *componentIndex) { }
double PointAlongCurveConstraintGetLineParameter(void *pConstraint) { return 0; }
void PointAlongCurveConstraintSetLineParameter(void *pConstraint, double value) { }
void PointOnCurveConstraintGetCurveIdentifier(void *pConstraint, guid_t *id,
                                              component_index_t *componentIndex) { }
void PointOnCurveConstraintGetPointIdentifier(void *pConstraint, guid_t *id,
                                              component_index_t *componentIndex) { }
void PointOnCurveConstraintSetCurveIdentifier(void *pConstraint, guid_t id,
                                              component_index_t *componentIndex) { }
void PointOnCurveConstraintSetPointIdentifier(void *pConstraint, guid_t id,
                                              component_index_t *componentIndex) { }
void PointPointLineIdentifierGetPointOneIdentifier(void *pIdentifier, guid_t *id,
                                                   component_index_t *componentIndex) { }
void PointPointLineIdentifierGetPointTwoIdentifier(void *pIdentifier, guid_t *id,
                                                   component_index_t *componentIndex) { }
void PointPointLineIdentifierSetPointOneIdentifier(void *pIdentifier, guid_t id,
                                                   component_index_t *componentIndex) { }
void PointPointLineIdentifierSetPointTwoIdentifier(void *pIdentifier, guid_t id,
                                                   component_index_t *componentIndex) { }
void RadiusConstraintGetArcIdentifier(void *pConstraint, guid_t *id, component_index_t *componentIndex) { }
double RadiusConstraintGetRadius(void *pConstraint) { return 0; }
void RadiusConstraintSetArcIdentifier(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
void RadiusConstraintSetRadius(void *pConstraint, double targetAngle) { }
void SetConstraintEventWatcherHooks(constraint_add_rem_proc constraintAddedProc,
                                    constraint_add_rem_proc constraintRemovedProc,
                                    constraint_changed_proc constraintChangedProc,
                                    constraints_add_rem_proc constraintsAddedProc,
                                    constraints_add_rem_proc constraintsRemovedProc,
                                    constraints_changed_proc constraintsChangedProc,
                                    constraint_widget_add_rem_proc constraintWidgetAddedProc,
                                    constraint_widget_add_rem_proc constraintWidgetRemovedProc) { }
void SketchConstraintsGetSketchPlane(void *pConstraints, plane_t *plane) { }
void TangentArcConstraintGetArcIdentifier(void *pConstraint, guid_t *id,
                                          component_index_t *componentIndex) { }
void TangentArcConstraintGetArcOrLineIdentifier(void *pConstraint, guid_t *id,
                                                component_index_t *componentIndex) { }
double TangentArcConstraintGetArcOrLineTangencyParameter(void *pConstraint) { return 0; }
double TangentArcConstraintGetArcTangencyParameter(void *pConstraint) { return 0; }
void TangentArcConstraintSetArcIdentifier(void *pConstraint, guid_t id, component_index_t *componentIndex) { }
void TangentArcConstraintSetArcOrLineIdentifier(void *pConstraint, guid_t id,
                                                component_index_t *componentIndex) { }
void TangentArcConstraintSetArcOrLineTangencyParameter(void *pConstraint, double value) { }
void TangentArcConstraintSetArcTangencyParameter(void *pConstraint, double value) { }
void ThreePointAngleIdentifierGetCenterPointIdentifier(void *pIdentifier, guid_t *id,
                                                       component_index_t *componentIndex) { }
void ThreePointAngleIdentifierGetEndPointIdentifier(void *pIdentifier, guid_t *id,
                                                    component_index_t *componentIndex) { }
void ThreePointAngleIdentifierGetStartPointIdentifier(void *pIdentifier, guid_t *id,
                                                      component_index_t *componentIndex) { }
void ThreePointAngleIdentifierSetCenterPointIdentifier(void *pIdentifier, guid_t id,
                                                       component_index_t *componentIndex) { }
void ThreePointAngleIdentifierSetEndPointIdentifier(void *pIdentifier, guid_t id,
                                                    component_index_t *componentIndex) { }
void ThreePointAngleIdentifierSetStartPointIdentifier(void *pIdentifier, guid_t id,
                                                      component_index_t *componentIndex) { }
void TryGetCurveParticlePoints(void *pCurve, void *pPoints, double tolerance) { }
void *VerticalConstraintGetIdentifierListConst(void *pConstraint) { return 0; }
