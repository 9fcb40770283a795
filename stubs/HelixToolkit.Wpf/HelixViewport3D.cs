// STAND-IN for HelixToolkit.Wpf (a 3D toolkit for WPF), which is not served here, with the members
// that the HWMonitor windows use: a viewport on WPF's own Viewport3D, with a perspective camera and
// a group of lights, and a text shown on a flat square in the scene. The toolkit's camera control,
// hit testing and text geometry are not rebuilt.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf;

[ContentProperty(nameof(Children))]
public class HelixViewport3D : ContentControl {

    private readonly Viewport3D m_oViewport = new Viewport3D();

    public HelixViewport3D() {
        m_oViewport.Camera = new PerspectiveCamera(new Point3D(0, 3, -9), new Vector3D(0, -3, 9), new Vector3D(0, 1, 0), 45);
        m_oViewport.Children.Add(new ModelVisual3D { Content = Lights });
        Content = m_oViewport;
    }

    public Visual3DCollection Children => m_oViewport.Children;

    public ProjectionCamera Camera => (ProjectionCamera)m_oViewport.Camera;

    public Model3DGroup Lights { get; } = new Model3DGroup();
}

public class TextVisual3D : ModelVisual3D {

    private string m_sText = "";
    private Brush m_oForeground = Brushes.Black;
    private double m_dHeight = 1;

    public string Text { get => m_sText; set { m_sText = value; Build(); } }

    public Brush Foreground { get => m_oForeground; set { m_oForeground = value; Build(); } }

    public double Height { get => m_dHeight; set { m_dHeight = value; Build(); } }

    /// <summary>The text is painted on a square of side Height, centred on the origin.</summary>
    private void Build() {
        double d = m_dHeight / 2;
        var oMesh = new MeshGeometry3D {
            Positions = new Point3DCollection { new Point3D(-d, -d, 0), new Point3D(d, -d, 0), new Point3D(d, d, 0), new Point3D(-d, d, 0) },
            TextureCoordinates = new PointCollection { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) },
            TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 },
        };
        var oText = new TextBlock { Text = m_sText, Foreground = m_oForeground };
        var oMaterial = new DiffuseMaterial(new VisualBrush(oText));
        Content = new GeometryModel3D(oMesh, oMaterial) { BackMaterial = oMaterial };
    }
}
