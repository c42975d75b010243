/*
 * Static helpers that search the WPF visual tree through VisualTreeHelper, either upward from a
 * node for a parent or downward depth-first for a child. Assignable variants match any type that
 * is assignable to the target type, so a search for Panel also finds a Grid. The other variants
 * match only the exact runtime type. Generic overloads pass typeof(T) on and cast the result with
 * as, so a miss gives null. The includeNode overloads test the start node before delegating.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class VisualTree
    {
        // Utility method to find a parent (optionally including the given node) that can be assigned to an instance of type T.
        public static T FindAssignableParent<T>(DependencyObject node, bool includeNode)
            where T : DependencyObject
        {
            return FindAssignableParent(node, typeof(T), includeNode) as T;
        }


        public static DependencyObject FindAssignableParent(DependencyObject node, Type type, bool includeNode)
        {
            if(node != null)
            {
                // The start node is tested only when includeNode is true; the two-argument
                // overload always begins with the node's parent.
                if(includeNode && type.IsAssignableFrom(node.GetType()))
                {
                    return node;
                }
            }
            return FindAssignableParent(node, type);
        }

        public static T FindAssignableParent<T>(DependencyObject node)
            where T : DependencyObject
        {
            return FindAssignableParent(node, typeof(T)) as T;
        }

        /// <summary>
        /// Walks up one parent at a time and returns the first ancestor whose type matches, or null
        /// once the root is passed; the start node itself is never tested.
        /// </summary>
        public static DependencyObject FindAssignableParent(DependencyObject node, Type type)
        {
            if(node == null)
            {
                return null;
            }

            while(true)
            {
                // Moves to the visual parent; a null result means the root was passed without a
                // match.
                node = VisualTreeHelper.GetParent(node);

                if(node == null)
                {
                    break;
                }

                if(type.IsAssignableFrom(node.GetType()))
                {
                    break;
                }
            }

            return node;
        }


        public static T FindParent<T>(DependencyObject node, bool includeNode)
            where T : DependencyObject
        {
            return FindParent(node, typeof(T), includeNode) as T;
        }


        public static DependencyObject FindParent(DependencyObject node, Type type, bool includeNode)
        {
            if (node != null)
            {
                // Exact comparison: a subclass of type does not match here, unlike the assignable
                // variant.
                if(includeNode && (type == node.GetType()))
                {
                    return node;
                }
            }
            return FindParent(node, type);
        }
        
        public static T FindParent<T>(DependencyObject node)
            where T : DependencyObject
        {
            return FindParent(node, typeof(T)) as T;
        }

        public static DependencyObject FindParent(DependencyObject node, Type type)
        {
            if(node == null)
            {
                return null;
            }

            while(true)
            {
                node = VisualTreeHelper.GetParent(node);

                if(node == null)
                {
                    break;
                }

                // A Grid ancestor does not satisfy a search for Panel here, although
                // FindAssignableParent would accept it.
                if(type == node.GetType())
                {
                    break;
                }
            } 

            return node;
        }

        public static T FindAssignableChild<T>(DependencyObject node, bool includeNode)
            where T : DependencyObject
        {
            return FindAssignableChild(node, typeof(T), includeNode) as T;
        }

        public static DependencyObject FindAssignableChild(DependencyObject node, Type type, bool includeNode)
        {
            // With includeNode false this still reaches the two-argument overload, which tests the
            // node itself before its children, so the start node can match either way.
            if (includeNode && type.IsAssignableFrom(node.GetType()))
                return node;

            return FindAssignableChild(node, type);
        }

        public static T FindAssignableChild<T>(DependencyObject node) 
            where T : DependencyObject
        {
            return FindAssignableChild(node, typeof(T)) as T;
        }

        public static DependencyObject FindAssignableChild(DependencyObject node, Type type)
        {
            if(type.IsAssignableFrom(node.GetType()))
            {
                return node;
            }

            // Otherwise, try descending recursively.
            for(int i = 0; i < VisualTreeHelper.GetChildrenCount(node); ++i)
            {
                // Depth-first pre-order: each child's whole subtree is searched before its next
                // sibling, and the first match found is returned.
                DependencyObject child = VisualTreeHelper.GetChild(node, i);
                DependencyObject childResult = FindAssignableChild(child, type);

                if(childResult != null)
                {
                    return childResult;
                }
            }

            // nothing found
            return null;
        }


        public static T FindChild<T>(DependencyObject node, bool includeNode) where T : DependencyObject
        {
            return FindChild(node, typeof(T), includeNode) as T;
        }


        public static DependencyObject FindChild(DependencyObject node, Type type, bool includeNode)
        {
            // As with the assignable variant, the two-argument overload also tests the start node,
            // so includeNode only changes which test runs first.
            if (includeNode && (type == node.GetType()))
                return node;

            return FindChild(node, type);
        }


        public static FrameworkElement FindChild(FrameworkElement node, String name, bool includeNode)
        {
            // Names are compared with ordinary string equality, so the match is case-sensitive.
            if (includeNode && name == node.Name)
                return node;

            return FindChild(node, name);
        }

        /// <summary>
        /// Recursively go down the visual tree and find the first element of the given type.
        /// <param name="node">The node to start descending from</param>
        /// </summary>
        public static T FindChild<T>(DependencyObject node) where T : DependencyObject
        {
            return FindChild(node, typeof(T)) as T;
        }

        public static DependencyObject FindChild(DependencyObject node, Type type)
        {
            // A null start gives null; child nodes from GetChild are passed back through this
            // check.
            if(node == null)
            {
                return null;
            }
            if(type == node.GetType())
            {
                return node;
            }

            // Otherwise, try descending recursively.
            for(int i = 0; i < VisualTreeHelper.GetChildrenCount(node); ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(node, i);
                // For a tree Window > Grid > (Button, TextBox), a TextBox search visits Window,
                // Grid, Button and everything under Button before it reaches TextBox.
                DependencyObject childResult = FindChild(child, type);

                if(childResult != null)
                {
                    return childResult;
                }
            }

            // nothing found
            return null;
        }


        public static FrameworkElement FindChild(FrameworkElement node, String name)
        {
            if(node == null)
            {
                return null;
            }
            if(name == node.Name)
            {
                return node;
            }

            // Otherwise, try descending recursively.
            for(int i = 0; i < VisualTreeHelper.GetChildrenCount(node); ++i)
            {
                // Only FrameworkElement children carry a Name, so any other visual is skipped
                // together with everything beneath it.
                FrameworkElement child = VisualTreeHelper.GetChild(node, i) as FrameworkElement;

                if(child != null)
                {
                    FrameworkElement childResult = FindChild(child, name);

                    if(childResult != null)
                    {
                        return childResult;
                    }
                }
            }

            // nothing found
            return null;
        }
    }
}
