using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Meshes of the overview's scene: flat quads and upright boxes, in scene units.
    /// </summary>
    internal static class Scene3D
    {
        /// <summary>
        /// A quad through four corners, seen from both sides.
        /// </summary>
        public static GeometryModel3D Quad(Point3D oFrontLeft, Point3D oFrontRight, Point3D oBackLeft, Point3D oBackRight, Color oColor)
        {
            var oMesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection { oFrontLeft, oFrontRight, oBackRight, oBackLeft },
                TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 },
            };
            var oMaterial = new DiffuseMaterial(new SolidColorBrush(oColor));
            return new GeometryModel3D(oMesh, oMaterial) { BackMaterial = oMaterial };
        }

        /// <summary>
        /// A box standing on the ground, centred on (dX, 0, dZ).
        /// </summary>
        public static GeometryModel3D Box(double dX, double dZ, double dSide, double dHeight, Color oColor)
        {
            double d = dSide / 2;
            var oMesh = new MeshGeometry3D();
            foreach (double dY in new[] { 0.0, dHeight })
            {
                oMesh.Positions.Add(new Point3D(dX - d, dY, dZ - d));
                oMesh.Positions.Add(new Point3D(dX + d, dY, dZ - d));
                oMesh.Positions.Add(new Point3D(dX + d, dY, dZ + d));
                oMesh.Positions.Add(new Point3D(dX - d, dY, dZ + d));
            }
            foreach (int n in new[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7 })
            {
                oMesh.TriangleIndices.Add(n);
            }
            return new GeometryModel3D(oMesh, new DiffuseMaterial(new SolidColorBrush(oColor)));
        }
    }

    /// <summary>
    /// An actuator of the overview, placed by its location (X left to right, Z front to back) and
    /// coloured by its state.
    /// </summary>
    public class Actuator3D : ModelVisual3D
    {
        public enum eState
        {
            Normal,
            Warning,
            Error,
            Alarm,
            NoCommunication,
            Test1,
            Test2,
        }

        private eState m_eState = eState.NoCommunication;

        public Actuator3D(Actuator oActuator)
        {
            Actuator = oActuator;
            Position = new Point3D(oActuator.Location.X, 0, oActuator.Location.Y);
            Draw();
        }

        public Actuator Actuator { get; }

        public Point3D Position { get; }

        public eState IsInAlarm
        {
            get { return m_eState; }
            set
            {
                m_eState = value;
                Draw();
            }
        }

        private void Draw()
        {
            Color oColor;
            switch (m_eState)
            {
                case eState.Normal: oColor = Colors.LimeGreen; break;
                case eState.Warning: oColor = Colors.Gold; break;
                case eState.Error:
                case eState.Alarm: oColor = Colors.Red; break;
                case eState.Test1: oColor = Colors.DodgerBlue; break;
                case eState.Test2: oColor = Colors.LightSkyBlue; break;
                default: oColor = Colors.Gray; break;
            }
            Content = Scene3D.Box(0, 0, 0.6, 1.5, oColor);
        }
    }

    /// <summary>
    /// The seat of the overview, drawn through its four corners, red when they could not be read.
    /// </summary>
    public class Plane3DModel : ModelVisual3D
    {
        public Point3D FrontLeft { get; private set; }
        public Point3D FrontRight { get; private set; }
        public Point3D BackLeft { get; private set; }
        public Point3D BackRight { get; private set; }

        public void Init(Point3D oFrontLeft, Point3D oFrontRight, Point3D oBackLeft, Point3D oBackRight, Platform.EConfiguration eConfiguration, bool bHaveError)
        {
            FrontLeft = oFrontLeft;
            FrontRight = oFrontRight;
            BackLeft = oBackLeft;
            BackRight = oBackRight;
            Content = Scene3D.Quad(oFrontLeft, oFrontRight, oBackLeft, oBackRight, bHaveError ? Colors.IndianRed : Colors.SteelBlue);
        }
    }

    /// <summary>
    /// The floor under the platform.
    /// </summary>
    public class Ground3DModel : ModelVisual3D
    {
        public Ground3DModel(Point3D oFrontLeft, Point3D oFrontRight, Point3D oBackLeft, Point3D oBackRight)
        {
            Content = Scene3D.Quad(oFrontLeft, oFrontRight, oBackLeft, oBackRight, Colors.DimGray);
        }
    }

    /// <summary>
    /// The fixed point a two-actuator seat tilts around.
    /// </summary>
    public class Pivot3D : ModelVisual3D
    {
        public Pivot3D(double dX, double dZ)
        {
            Position = new Point3D(dX, 0, dZ);
            Content = Scene3D.Box(0, 0, 0.3, 1.0, Colors.Silver);
        }

        public Point3D Position { get; }
    }
}
