using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Flips from the old to the new content: both are faces of a prism in a <see cref="Viewport3D"/>
    /// that turns in <see cref="Direction"/> until the new face looks at the viewer.
    /// </summary>
    public class TransitionRotate3D : Transition
    {
        #region Private fields
        private const double FieldOfView = 45;
        #endregion

        #region Dependency properties
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(RotateDirection), typeof(TransitionRotate3D), new UIPropertyMetadata(RotateDirection.Left));

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(TransitionRotate3D), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty ContainedProperty =
            DependencyProperty.Register("Contained", typeof(bool), typeof(TransitionRotate3D), new UIPropertyMetadata(false));

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(Duration), typeof(TransitionRotate3D), new UIPropertyMetadata(Duration.Automatic));
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the direction the old content turns away to.
        /// </summary>
        public RotateDirection Direction
        {
            get { return (RotateDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the angle in degrees between the two faces: 0 turns a card over (180 degrees),
        /// 90 turns a cube by a quarter.
        /// </summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the turning faces are clipped to the bounds of the presenter.
        /// </summary>
        public bool Contained
        {
            get { return (bool)GetValue(ContainedProperty); }
            set { SetValue(ContainedProperty, value); }
        }

        /// <summary>
        /// How long should the transition take to complete.
        /// </summary>
        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        #endregion

        #region Overrides
        protected internal override void BeginTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            Size size = transitionElement.RenderSize;
            RotateDirection direction = Direction;
            bool vertical = direction == RotateDirection.Up || direction == RotateDirection.Down;
            Vector3D axis = vertical ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0);
            double turn = (direction == RotateDirection.Left || direction == RotateDirection.Up) ? Angle - 180 : 180 - Angle;
            // both faces touch a circle around the axis, so that their edges meet
            double radius = (vertical ? size.Height : size.Width) / 2 * Math.Tan(Angle * Math.PI / 360);

            newContent.ApplyTemplate();
            var faces = new Model3DGroup();
            faces.Children.Add(new AmbientLight(Colors.White));
            faces.Children.Add(CreateFace(oldContent, size, radius, null));
            faces.Children.Add(CreateFace(newContent, size, radius, new RotateTransform3D(new AxisAngleRotation3D(axis, -turn))));
            var rotation = new AxisAngleRotation3D(axis, 0);
            faces.Transform = new RotateTransform3D(rotation);

            var camera = new PerspectiveCamera();
            camera.FieldOfView = FieldOfView;
            camera.Position = new Point3D(0, 0, radius + size.Width / 2 / Math.Tan(FieldOfView * Math.PI / 360));
            camera.LookDirection = new Vector3D(0, 0, -1);
            camera.UpDirection = new Vector3D(0, 1, 0);

            var viewport = new Viewport3D();
            viewport.IsHitTestVisible = false;
            viewport.ClipToBounds = Contained;
            viewport.Camera = camera;
            viewport.Children.Add(new ModelVisual3D() { Content = faces });

            // the faces show the content; the content itself stays in its place, invisible
            oldContent.Opacity = 0;
            newContent.Opacity = 0;
            Panel host = transitionElement.Host;
            host.Children.Add(viewport);

            var animation = new DoubleAnimation(turn, Duration);
            animation.Completed += delegate
            {
                host.Children.Remove(viewport);
                EndTransition(transitionElement, oldContent, newContent);
            };
            rotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, animation);
        }

        protected override void OnTransitionEnded(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            newContent.ClearValue(UIElement.OpacityProperty);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// A rectangle of the size of the presenter at <paramref name="radius"/> before the axis,
        /// painted with the visual the content presenter shows.
        /// </summary>
        private static GeometryModel3D CreateFace(ContentPresenter content, Size size, double radius, Transform3D transform)
        {
            double x = size.Width / 2;
            double y = size.Height / 2;
            var mesh = new MeshGeometry3D();
            mesh.Positions = new Point3DCollection(new[] { new Point3D(-x, y, radius), new Point3D(x, y, radius), new Point3D(x, -y, radius), new Point3D(-x, -y, radius) });
            mesh.TextureCoordinates = new PointCollection(new[] { new Point(0, 0), new Point(1, 0), new Point(1, 1), new Point(0, 1) });
            mesh.TriangleIndices = new Int32Collection(new[] { 0, 3, 2, 0, 2, 1 });

            // brush the presenter's child, not the presenter, whose opacity is 0 meanwhile
            Brush brush = Brushes.Transparent;
            if (VisualTreeHelper.GetChildrenCount(content) > 0)
            {
                var visualBrush = new VisualBrush((Visual)VisualTreeHelper.GetChild(content, 0));
                visualBrush.ViewboxUnits = BrushMappingMode.Absolute;
                visualBrush.Viewbox = new Rect(size);
                brush = visualBrush;
            }

            var face = new GeometryModel3D(mesh, new DiffuseMaterial(brush));
            face.Transform = transform;
            return face;
        }
        #endregion
    }
}
