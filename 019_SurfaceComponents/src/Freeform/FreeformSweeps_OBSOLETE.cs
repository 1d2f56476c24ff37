/*
 * Four Grasshopper components that build sweep surfaces with RhinoCommon: one-rail and two-rail
 * variants, each in a simple form and an options-driven form. Each Process reads its inputs by
 * index, converts them to Rhino curves through CurveBroker, and stops with an error naming the
 * input when a rail does not convert. It then calls a Brep sweep with the absolute tolerance and
 * reports a sweep failure when the result is null or empty. The options-driven variants unpack a
 * tuple through a parser and output every brep as a twig. The simple variants join any fragments
 * and output one item. The input indices used in Process must match the order in which AddInputs
 * declares the inputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform;

/// <summary>
/// A sweep surface through a set of shape curves along one rail, with sweep options.
/// </summary>
[IoId( "00000000-30ee-41f7-9a72-90958aa1a037" )]
[Author( "ObleDor"  )]
[Obsolete]
public sealed class Sweep1Exotic_OBSOLETE : Grasshopper2.Components.Component, IPinCushion
{
    /// <summary>
    /// Registers the component under Surface &gt; Freeform at Obscure rank, so it ranks lower than
    /// the simple one-rail sweep, which uses Normal rank.
    /// </summary>
    public Sweep1Exotic_OBSOLETE()
        : base( new Nomen
          ( "Sweep 1 Exotic"
          , "Create a sweep surface from one rail, several shape curves and advanced options."
          , "Surface"
          , "Freeform"
          , 6
          , Rank.Obscure )
        )
    { }

    /// <summary>
    /// Used when a saved document is read back; the reader is passed straight to the base class.
    /// </summary>
    public Sweep1Exotic_OBSOLETE( IReader reader ) : base( reader ) { }

    /// <summary>
    /// Declaration order fixes the indices Process reads: shapes are 0, the rail is 1 and the
    /// options are 2.
    /// </summary>
    protected override void AddInputs( InputAdder inputs )
    {
        // Twig access hands Process every shape in the twig at once, so one sweep can pass through
        // several sections.
        inputs.AddCurve
          ( "Shapes"
          , "Sh"
          , "One or more sweep shape curves."
          , Access.Twig
          , Requirement.MustExist
          );

        inputs.AddCurve
          ( "Rail Curve"
          , "Rc"
          , "Sweep rail curve."
          , Access.Item
          , Requirement.MustExist
          );

        // The default options tuple gives this required input a value without a wire.
        inputs.AddTuple
          ( "Sweep Options"
          , "Op"
          , "Sweep options. These options can be created using separate components available in the Surface-Freeform panel."
          , Access.Item
          , Requirement.MustExist
          ).Set( FreeformSweepOptions.DefaultOptions );
    }

    protected override void AddOutputs( OutputAdder outputs )
    {
        // Twig output lets every brep returned by the sweep go out without being joined.
        outputs.AddSurface
          ( "Surfaces"
          , "Sf"
          , "One or more surfaces based on sweep curves and options."
          , Access.Twig
          );
    }

    /// <summary>
    /// Lists the absolute tolerance pin as the only supported pin; the array is rebuilt on each
    /// read.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins => new Guid[]
    {
        AbsoluteTolerancePin.Id
    };

    protected override void Process( IDataAccess access )
    {
        access.GetITwig( 0, out var shape_trunk );
        access.GetItem( 1, out object rail_obj );
        access.GetItem( 2, out NTuple options );


        // Null items are dropped before conversion.
        var shape_crvs = CurveBroker.ToRhinoCurves( shape_trunk.NonNullItems );
        var rail_crv = CurveBroker.ToRhinoCurve( rail_obj );
        // Only the rail is validated; NameIn(1) puts the rail input's display name into the
        // message.
        if ( rail_crv is null )
        {
            access.AddError( "The '" + access.NameIn( 1 ) + "' input contains the wrong data.",
                "Sweep rails must be a recognised type of curve." );
            return;
        }

        // The options tuple is unpacked into nine values that map directly onto arguments of the
        // RhinoCommon sweep call below.
        FreeformSweepOptions.ParseSweepOptions
          ( options
          , out var options_closed
          , out var options_frame
          , out var options_blend
          , out var options_miter
          , out var normal
          , out int refit
          , out var refit_dist
          , out var rail_start_point
          , out var rail_end_point );

        // Closed forces closure and Implied follows the rail, so Implied with an open rail gives
        // false; any other option value gives false.
        bool closed = options_closed is GhSweepClosed.Closed || (options_closed is GhSweepClosed.Implied && rail_crv.IsClosed);

        // A positive rebuild count wins over a refit distance: refit 5 with distance 0.01 gives
        // Rebuild, refit 0 with distance 0.01 gives Refit, and both zero give None.
        SweepRebuild rebuild = SweepRebuild.None;
        if ( refit > 0 ) rebuild = SweepRebuild.Rebuild;
        else if ( refit_dist > 0.0 ) rebuild = SweepRebuild.Refit;

        access.GetTolerance( out double abs_tol );
        // Arguments are passed positionally, so their order must match this RhinoCommon overload
        // exactly.
        var breps = Brep.CreateFromSweep
          ( rail_crv
          , shape_crvs
          , rail_start_point
          , rail_end_point
          , options_frame
          , normal
          , closed
          , options_blend
          , options_miter
          , abs_tol
          , rebuild
          , refit
          , refit_dist );

        // Both a null result and an empty array end here with an error and no output.
        if ( Grasshopper2.Extensions.ArrayEx.IsNullOrEmpty( breps ) )
        {
            access.AddError( "Sweep failure.", "The sweep surface could not be resolved given these rail and shape curves." );
            return;
        }

        access.SetTwig( 0, breps );
    }
}

/// <summary>
/// A simple sweep surface over a single rail curve.
/// </summary>
[IoId( "00000000-10a9-4099-a306-8425d2709d32" )]
[Author( "ObleDor"  )]
[Obsolete]
public sealed class SweepFromRail_OBSOLETE : Grasshopper2.Components.Component, IPinCushion
{
    /// <summary>
    /// Normal rank, unlike the exotic variants, which use Obscure.
    /// </summary>
    public SweepFromRail_OBSOLETE()
        : base( new Nomen
          ( "Sweep From Rail"
          , "Create a surface by sweeping a shape curve over a rail curve."
          , "Surface"
          , "Freeform"
          , 6
          , Rank.Normal )
        )
    { }

    public SweepFromRail_OBSOLETE( IReader reader ) : base( reader ) { }

    /// <summary>
    /// Both inputs use item access, so Process runs once for each shape and rail pair supplied.
    /// </summary>
    protected override void AddInputs( InputAdder inputs )
    {
        inputs.AddCurve
          ( "Shape"
          , "Sh"
          , "Sweep shape curve."
          , Access.Item
          , Requirement.MustExist
          );

        inputs.AddCurve
          ( "Rail"
          , "Rl"
          , "Sweep rail curve."
          , Access.Item
          , Requirement.MustExist
          );
    }

    protected override void AddOutputs( OutputAdder outputs )
    {
        outputs.AddSurface
          ( "Sweep Surface"
          , "Sf"
          , "Sweep surface based on rail and shape curves."
          , Access.Item
          );
    }

    IEnumerable<Guid> IPinCushion.SupportedPins => new Guid[]
    {
        AbsoluteTolerancePin.Id
    };

    /// <summary>
    /// Only the rail conversion is checked before sweeping.
    /// </summary>
    protected override void Process( IDataAccess access )
    {
        access.GetItem( 0, out object shape_obj );
        access.GetItem( 1, out object rail_obj );

        var shape = CurveBroker.ToRhinoCurve( shape_obj );
        var rail = CurveBroker.ToRhinoCurve( rail_obj );
        if ( rail is null )
        {
            access.AddError( "The '" + access.NameIn( 1 ) + "' input contains the wrong data.",
                "Sweep rails must be a recognised type of curve." );
            return;
        }

        // The same tolerance drives both the segmented sweep and the later join, so fragments that
        // meet within it can merge.
        access.GetTolerance( out double abs_tol );
        // The shape conversion is not checked for null here, and the sweep is closed only when the
        // rail is closed.
        var breps = Brep.CreateFromSweepSegmented( rail, shape, rail.IsClosed, abs_tol );

        // With nothing returned there is nothing to join or output, so processing stops.
        if ( Grasshopper2.Extensions.ArrayEx.IsNullOrEmpty( breps ) )
        {
            access.AddError( "Sweep failure.", "The sweep surface could not be resolved given these rail and shape curves." );
            return;
        }

        // Joining runs only for several pieces; for example, three touching pieces may join into
        // one brep.
        if ( breps.Length > 1 ) breps = Brep.JoinBreps( breps, abs_tol );

        // A single brep is the normal result; any other count after joining is reported below.
        if ( breps.Length is 1 )
        {
            access.SetItem( 0, breps[0] );
        }
        else
        {
            // The error is raised, but the first fragment is still written, so downstream
            // components receive a partial surface.
            access.AddError( "Sweep failure.", "The sweep surface as resolved consists of multiple disjoint fragments, only the first of which is outputted." );
            access.SetItem( 0, breps[0] );
        }
    }
}

/// <summary>
/// A double-rail sweep through a set of shape curves, with sweep options.
/// </summary>
[IoId( "00000000-1868-4540-8d46-e2ad7a8ff1f0" )]
[Author( "ObleDor"  )]
[Obsolete]
public sealed class Sweep2Exotic_OBSOLETE : Grasshopper2.Components.Component, IPinCushion
{
    /// <summary>
    /// Same category as the one-rail exotic sweep, also at Obscure rank.
    /// </summary>
    public Sweep2Exotic_OBSOLETE()
        : base( new Nomen
          ( "Sweep 2 Exotic"
          , "Create a sweep surface from two rails, several shape curves and advanced options."
          , "Surface"
          , "Freeform"
          , 6
          , Rank.Obscure )
        )
    { }

    public Sweep2Exotic_OBSOLETE( IReader reader ) : base( reader ) { }

    /// <summary>
    /// Indices follow this order: shapes 0, first rail 1, second rail 2, options 3.
    /// </summary>
    protected override void AddInputs( InputAdder inputs )
    {
        inputs.AddCurve
          ( "Shapes"
          , "Sh"
          , "One or more sweep shape curves."
          , Access.Twig
          , Requirement.MustExist
          );

        inputs.AddCurve
          ( "First Rail"
          , "R1"
          , "First sweep rail curve."
          , Access.Item
          , Requirement.MustExist
          );

        inputs.AddCurve
          ( "Second Rail"
          , "R2"
          , "Second sweep rail curve."
          , Access.Item
          , Requirement.MustExist
          );

        // The two-rail input defaults to DoubleSweepOptions rather than the one-rail options.
        inputs.AddTuple
          ( "Sweep Options"
          , "Op"
          , "Sweep options. These options can be created using separate components available in the Surface-Freeform panel."
          , Access.Item
          , Requirement.MustExist
          ).Set( DoubleSweepOptions.DefaultOptions );
    }

    protected override void AddOutputs( OutputAdder outputs )
    {
        outputs.AddSurface
          ( "Surfaces"
          , "Sf"
          , "One or more surfaces based on sweep curves and options."
          , Access.Twig
          );
    }

    IEnumerable<Guid> IPinCushion.SupportedPins => new Guid[]
    {
        AbsoluteTolerancePin.Id
    };

    protected override void Process( IDataAccess access )
    {
        access.GetITwig( 0, out var shape_trunk );
        access.GetItem( 1, out object rail1_obj );
        access.GetItem( 2, out object rail2_obj );
        access.GetItem( 3, out NTuple options );

        // Null shapes are skipped as in the one-rail variant.
        var shape_crvs = CurveBroker.ToRhinoCurves( shape_trunk.NonNullItems );
        var rail1_crv = CurveBroker.ToRhinoCurve( rail1_obj );
        var rail2_crv = CurveBroker.ToRhinoCurve( rail2_obj );

        // Rails are checked in order, so when both fail only the first rail's error is reported.
        if ( rail1_crv is null )
        {
            access.AddError( "The '" + access.NameIn( 1 ) + "' input contains the wrong data.",
                "Sweep rails must be a recognised type of curve." );
            return;
        }

        if ( rail2_crv is null )
        {
            access.AddError( "The '" + access.NameIn( 2 ) + "' input contains the wrong data.",
                "Sweep rails must be a recognised type of curve." );
            return;
        }

        // The two-rail options unpack into eight values, including the same-height and road-like
        // flags and a start point for each rail.
        DoubleSweepOptions.ParseSweepOptions
          ( options
          , out var options_closed
          , out bool sameHeight
          , out bool roadlikeNormal
          , out int refit
          , out double refit_dist
          , out var rail1_point
          , out var rail2_point );

        // Under Implied both rails must be closed: a closed first rail with an open second rail
        // gives false.
        bool closed = options_closed is GhSweepClosed.Closed
                    || ( options_closed is GhSweepClosed.Implied && rail1_crv.IsClosed && rail2_crv.IsClosed );

        // Same precedence as the one-rail variant: a positive rebuild count overrides the refit
        // distance.
        SweepRebuild rebuild = SweepRebuild.None;
        if ( refit > 0 ) rebuild = SweepRebuild.Rebuild;
        else if ( refit_dist > 0.0 ) rebuild = SweepRebuild.Refit;

        access.GetTolerance( out double abs_tol );
        // The same-height flag is passed last, matching this overload's parameter order; the
        // road-like flag is parsed but not passed.
        var breps = Brep.CreateFromSweep
          ( rail1_crv
          , rail2_crv
          , shape_crvs
          , rail1_point
          , rail2_point
          , closed
          , abs_tol
          , rebuild
          , refit
          , refit_dist
          , sameHeight );

        if ( Grasshopper2.Extensions.ArrayEx.IsNullOrEmpty( breps ) )
        {
            access.AddError( "Sweep failure.", "The sweep surface could not be resolved given these rail and shape curves." );
            return;
        }

        // All resulting breps are output unjoined, one per twig entry.
        access.SetTwig( 0, breps );
    }
}

/// <summary>
/// A simple double-rail sweep surface.
/// </summary>
[IoId( "00000000-b0ab-4735-8017-6a40ef0d7f88" )]
[Author( "ObleDor"  )]
[Obsolete]
public sealed class SweepFromRails_OBSOLETE : Grasshopper2.Components.Component, IPinCushion
{
    /// <summary>
    /// Normal-rank counterpart of the two-rail exotic sweep, taking one shape.
    /// </summary>
    public SweepFromRails_OBSOLETE()
        : base( new Nomen
          ( "Sweep From Rails"
          , "Create a surface by sweeping a shape curve over two rail curves."
          , "Surface"
          , "Freeform"
          , 6
          , Rank.Normal )
        )
    { }

    public SweepFromRails_OBSOLETE( IReader reader ) : base( reader ) { }

    /// <summary>
    /// Three item inputs: shape 0, first rail 1, second rail 2.
    /// </summary>
    protected override void AddInputs( InputAdder inputs )
    {
        inputs.AddCurve
          ( "Shape"
          , "Sh"
          , "Sweep shape curve."
          , Access.Item
          , Requirement.MustExist
          );

        inputs.AddCurve
          ( "First Rail"
          , "R1"
          , "First sweep rail curve."
          , Access.Item
          , Requirement.MustExist
          );

        inputs.AddCurve
          ( "Second Rail"
          , "R2"
          , "Second sweep rail curve."
          , Access.Item
          , Requirement.MustExist
          );
    }

    protected override void AddOutputs( OutputAdder outputs )
    {
        outputs.AddSurface
          ( "Sweep Surface"
          , "Sf"
          , "Sweep surface based on rails and shape curves."
          , Access.Item
          );
    }

    IEnumerable<Guid> IPinCushion.SupportedPins => new Guid[]
    {
        AbsoluteTolerancePin.Id
    };

    protected override void Process( IDataAccess access )
    {
        access.GetItem( 0, out object shape_obj );
        access.GetItem( 1, out object rail1_obj );
        access.GetItem( 2, out object rail2_obj );

        var shape = CurveBroker.ToRhinoCurve( shape_obj );
        var rail1 = CurveBroker.ToRhinoCurve( rail1_obj );
        var rail2 = CurveBroker.ToRhinoCurve( rail2_obj );

        // Each rail produces its own error, naming its own input index.
        if ( rail1 is null )
        {
            access.AddError( "The '" + access.NameIn( 1 ) + "' input contains the wrong data.",
                "Sweep rails must be a recognised type of curve." );
            return;
        }

        if ( rail2 is null )
        {
            access.AddError( "The '" + access.NameIn( 2 ) + "' input contains the wrong data.",
                "Sweep rails must be a recognised type of curve." );
            return;
        }

        // One tolerance serves both the sweep and the join below.
        access.GetTolerance( out double abs_tol );
        // The sweep is closed only when both rails are closed; the shape conversion is not checked
        // for null here.
        var breps = Brep.CreateFromSweep( rail1, rail2, shape, rail1.IsClosed && rail2.IsClosed, abs_tol );

        if ( Grasshopper2.Extensions.ArrayEx.IsNullOrEmpty( breps ) )
        {
            access.AddError( "Sweep failure.", "The sweep surface could not be resolved given these rail and shape curves." );
            return;
        }

        // Pieces from the two-rail sweep are joined before the count check, just as in the
        // one-rail simple sweep.
        if ( breps.Length > 1 ) breps = Brep.JoinBreps( breps, abs_tol );

        if ( breps.Length is 1 )
        {
            access.SetItem( 0, breps[0] );
        }
        else
        {
            // The first fragment is still output alongside the error, so the result reaches
            // downstream.
            access.AddError( "Sweep failure.", "The sweep surface as resolved consists of multiple disjoint fragments, only the first of which is outputted." );
            access.SetItem( 0, breps[0] );
        }
    }
}
