/*
 * Declares one parameterless Draw method for viewpoint animation drawing.
 */
namespace Priteza.PritezaViewer.Layout.Scene3D.ViewpointsAnimation
{
    public interface IViewpointsAnimatorDrawController
    {
        void Draw();
    }
}
