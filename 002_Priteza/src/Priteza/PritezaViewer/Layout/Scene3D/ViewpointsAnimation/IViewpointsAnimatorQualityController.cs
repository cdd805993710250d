/*
 * Declares two start calls: one for showing a viewpoint, one for a viewpoint sequence.
 */
namespace Priteza.PritezaViewer.Layout.Scene3D.ViewpointsAnimation
{
    public interface IViewpointsAnimatorQualityController
    {
        void StartViewpointShowing();
        void StartViewpointsSequence();
    }
}
