/*
 * Two WPF control subclasses: a slider that carries a Format string, and a stack panel whose
 * children and grid cell can be set through plain properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace telneno.AdaptiveGamingConfigurator
{
	public class SliderCustom : Slider
	{
		
        public string Format { get; set; }

    	
		
		public SliderCustom()
		{
		}
	}

    public class StackPanelRange : StackPanel
    {
        /// <summary>
        /// The getter builds a new array on each call, so editing it leaves Children unchanged; the
        /// setter appends and keeps any children already present.
        /// </summary>
        public UIElement[] ChildrenRange
        {
            get
            {
                System.Collections.Generic.List<UIElement> childItems = new System.Collections.Generic.List<UIElement>();
                foreach (var item in Children)
                    childItems.Add((UIElement)item);

                return childItems.ToArray();
            }

            set
            {
                foreach (UIElement item in value)
                    Children.Add(item);
            }
        }

        public int GridColumn
        {
            set { Grid.SetColumn(this, value); }
        }
        public int GridRow
        {
            set { Grid.SetRow(this, value); }
        }
        
    }
}
