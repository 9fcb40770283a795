/*
 * StackPanel that exposes its Grid placement and its children as plain properties, so all of them
 * can be set in one initializer or markup element.
 */
#nullable enable

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace telneno.InputDeviceMapper
{
    public class StackPanelRange : StackPanel
    {
        /// <summary>
        /// Write-only: it sets the Grid.Column attached property on this panel and offers no
        /// getter, and GridRow works the same way for Grid.Row.
        /// </summary>
        public int GridColumn
        {
            set
            {
                Grid.SetColumn(this, value);
            }
        }

        public int GridRow
        {
            set
            {
                Grid.SetRow(this, value);
            }
        }
        
        /// <summary>
        /// Getting copies the children into a new array. Setting appends the given elements after
        /// the existing ones without clearing, so assigning twice keeps both sets.
        /// </summary>
        public UIElement[] ChildrenRange
        {
            get
            {
                List<UIElement> elements = new();

                foreach (var child in Children)
                {
                    elements.Add((UIElement)child);
                }

                return elements.ToArray();
            }

            set
            {
                foreach (UIElement child in value)
                {
                    Children.Add(child);
                }
            }
        }
    }
}
