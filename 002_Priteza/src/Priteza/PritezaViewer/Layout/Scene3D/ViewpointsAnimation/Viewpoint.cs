/*
 * Enumerates viewpoint kinds for 3D scene animation, and the two trajectory shapes, Line and Arc.
 */
using Priteza.Framework.Geometry;
using Priteza.PritezaViewer.Document;
using Priteza.PritezaViewer.Document.Enveloping;
using Priteza.PritezaViewer.Layout.Scene3D.Collision;
using Priteza.Framework.Geometry.ThreeD;
using System.Windows.Media.Media3D;

namespace Priteza.PritezaViewer.Layout.Scene3D.ViewpointsAnimation
{
    /// <summary>
    /// Values are implicit, so Unknown is zero and the default; inserting a member renumbers every
    /// later one.
    /// </summary>
    public enum ViewpointType
    {
        Unknown,
        Top,
        Center,
        Left,
        Right,
        Front,
        Back,
        FromBestAngle,
        FromLeastWall,
        ToBestAngle,
        ToLargestWall,
        BathTop,
        FromDoor,
        SideViewOfBidet,
        SideViewOfBidetArmature,
        SideViewOfToilet,
        SideViewOfWash,
        SideViewOfWashbasinArmature,
        SittingInBath,
        ToDoor,
        ToiletTop,
        WashbasinTop,
        CatViewFromDoor,
        SittingOnToiletViewpoint,
        /// <summary>
        /// CustomViewpoint1 through CustomViewpoint10 are numbered members, separate from the
        /// single CustomViewpoint member at the end.
        /// </summary>
        CustomViewpoint1,
        CustomViewpoint2,
        CustomViewpoint3,
        CustomViewpoint4,
        CustomViewpoint5,
        CustomViewpoint6,
        CustomViewpoint7,
        CustomViewpoint8,
        CustomViewpoint9,
        CustomViewpoint10,
        CustomViewpoint
    }

    /// <summary>
    /// Line is zero and therefore the default Trajectory value.
    /// </summary>
    public enum Trajectory
    {
        Line,
        Arc
    }
}
