/* Stand-in for IgesCoreLib, the native IGES writer library of part 017 (not in the repository). Only the
 * entry points that the part's P/Invoke declarations name and its code calls (017_exportIGES/src/ExportIGES.cs),
 * with their signatures:
 * - an options object (CreateIgesOptions, a copy of one, DeleteIgesOptions) keeps every value set on it
 *   and gives it back; a new one holds the defaults the part's comments and settings give;
 * - SetIgesOptions keeps a copy as the options of the next write, IgesHeaderSetDetails keeps the
 *   header details;
 * - WriteIGESFile reads the host's native document, which is not here: it writes nothing and reports
 *   failure. CallIgesHelp has no help to open.
 * Strings: names come in as UTF-16 (LPWStr). A name is given back into the host's wide string (a
 * StringHolder's pointer; see stubs/RhinoCommon's StringWrapper): one field, the text, which the setter
 * frees and replaces with text allocated with malloc.
 * Build: gcc -shared -fPIC -o libIgesCoreLib.so IgesCoreLib.c */
#include <stdlib.h>
#include <string.h>

typedef unsigned short wchar16;
typedef struct { wchar16 *text; } host_string_t;

typedef struct
{
  wchar16 *name;
  int version, eol, point_objects, curve_max_degree, surfaces, poly_surfaces, meshes, max_surface_degree, solids,
    catia_version;
  double scale, catia_tolsize;
  unsigned char hide_dependent_objects, doubles_use_e, no_zeros_in_t_section, composite_curves_as_single_bsplines,
    simplify_curves, fit_rational_curves, clamp_curve_end_knots, use_parent_label_on_curves,
    force_bezier_knots_on_curves, flag_dependent_curves_as_03, write_non_planar_unit_normal, simplify_surfaces,
    fit_rational_surfaces, clamp_surface_end_knots, use_parent_label_on_surfaces, force_bezier_knots_on_surfaces,
    flag_dependent_surfaces_as_03, split_closed_surfaces, split_bipolar_surfaces, force_trimmed_surfaces;
} iges_options_t;

/* A copy of s (NULL for NULL), allocated with malloc. */
static wchar16 *copy_string(const wchar16 *s)
{
  size_t n = 0;
  wchar16 *copy;
  if (!s)
    return 0;
  while (s[n])
    n++;
  copy = malloc((n + 1) * sizeof(wchar16));
  if (copy)
    memcpy(copy, s, (n + 1) * sizeof(wchar16));
  return copy;
}

/* The options of the next write and the header details. */
static iges_options_t current_options;
static struct
{
  wchar16 *author, *organization, *sender_id, *receiver_id;
  int units, string_type;
  double tolerance;
  unsigned char notes_in_start_section, render_color_as_iges_color;
} header;

/* IGES 5.2, CRLF, scale 1, separate points (116) and surfaces (143), no degree limit, no meshes, parent
 * labels and unit normals written, CATIA tolerance size 100000. */
void *CreateIgesOptions(void)
{
  iges_options_t *options = calloc(1, sizeof(iges_options_t));
  if (!options)
    return 0;
  options->version = 1;
  options->eol = 1;
  options->scale = 1.0;
  options->point_objects = 116;
  options->surfaces = 143;
  options->use_parent_label_on_curves = 1;
  options->write_non_planar_unit_normal = 1;
  options->use_parent_label_on_surfaces = 1;
  options->catia_tolsize = 100000.0;
  return options;
}

void *CreateIgesOptionsFromIgesOptions(const iges_options_t *src)
{
  iges_options_t *options;
  if (!src || !(options = malloc(sizeof(iges_options_t))))
    return 0;
  *options = *src;
  options->name = copy_string(src->name);
  return options;
}

void DeleteIgesOptions(iges_options_t *options)
{
  if (options)
    free(options->name);
  free(options);
}

void IgesOptionsSetName(iges_options_t *options, const wchar16 *name)
{
  free(options->name);
  options->name = copy_string(name);
}

void IgesOptionsGetName(const iges_options_t *options, host_string_t *string)
{
  free(string->text);
  string->text = copy_string(options->name);
}

#define OPTION(type, Name, field) \
  void IgesOptionsSet##Name(iges_options_t *options, type value) { options->field = value; } \
  type IgesOptionsGet##Name(const iges_options_t *options) { return options->field; }

OPTION(int, Version, version)
OPTION(int, Eol, eol)
OPTION(double, Scale, scale)
OPTION(unsigned char, HideDependentObjects, hide_dependent_objects)
OPTION(unsigned char, DoublesUseE, doubles_use_e)
OPTION(unsigned char, NoZerosInTSection, no_zeros_in_t_section)
OPTION(int, PointObjects, point_objects)
OPTION(int, CurveMaxDegree, curve_max_degree)
OPTION(unsigned char, CompositeCurvesAsSingleBsplines, composite_curves_as_single_bsplines)
OPTION(unsigned char, SimplifyCurves, simplify_curves)
OPTION(unsigned char, FitRationalCurves, fit_rational_curves)
OPTION(unsigned char, ClampCurveEndKnots, clamp_curve_end_knots)
OPTION(unsigned char, UseParentLabelOnCurves, use_parent_label_on_curves)
OPTION(unsigned char, ForceBezierKnotsOnCurves, force_bezier_knots_on_curves)
OPTION(unsigned char, FlagDependentCurvesAs03, flag_dependent_curves_as_03)
OPTION(unsigned char, WriteNonPlanarUnitNormal, write_non_planar_unit_normal)
OPTION(int, Surfaces, surfaces)
OPTION(int, PolySurfaces, poly_surfaces)
OPTION(int, Meshes, meshes)
OPTION(int, MaxSurfaceDegree, max_surface_degree)
OPTION(int, Solids, solids)
OPTION(unsigned char, SimplifySurfaces, simplify_surfaces)
OPTION(unsigned char, FitRationalSurfaces, fit_rational_surfaces)
OPTION(unsigned char, ClampSurfaceEndKnots, clamp_surface_end_knots)
OPTION(unsigned char, UseParentLabelOnSurfaces, use_parent_label_on_surfaces)
OPTION(unsigned char, ForceBezierKnotsOnSurfaces, force_bezier_knots_on_surfaces)
OPTION(unsigned char, FlagDependentSurfacesAs03, flag_dependent_surfaces_as_03)
OPTION(unsigned char, SplitClosedSurfaces, split_closed_surfaces)
OPTION(unsigned char, SplitBiPolarSurfaces, split_bipolar_surfaces)
OPTION(unsigned char, ForceTrimmedSurfaces, force_trimmed_surfaces)
OPTION(int, CATIAVersion, catia_version)
OPTION(double, CATIA_TOLSIZE, catia_tolsize)

void CallIgesHelp(void) { }

unsigned char SetIgesOptions(const iges_options_t *options)
{
  if (!options)
    return 0;
  free(current_options.name);
  current_options = *options;
  current_options.name = copy_string(options->name);
  return 1;
}

void IgesHeaderSetDetails(const wchar16 *author, const wchar16 *organization, const wchar16 *senderId,
                          const wchar16 *receiverId, int units, int stringType, double tolerance,
                          unsigned char notesInStartSection, unsigned char renderColorAsIgesColor)
{
  free(header.author);
  free(header.organization);
  free(header.sender_id);
  free(header.receiver_id);
  header.author = copy_string(author);
  header.organization = copy_string(organization);
  header.sender_id = copy_string(senderId);
  header.receiver_id = copy_string(receiverId);
  header.units = units;
  header.string_type = stringType;
  header.tolerance = tolerance;
  header.notes_in_start_section = notesInStartSection;
  header.render_color_as_iges_color = renderColorAsIgesColor;
}

/* Writing walks the host's native document (pDoc), which is not here. */
unsigned char WriteIGESFile(const wchar16 *fileName, void *pDoc, void *pFileWriteOptions) { return 0; }
