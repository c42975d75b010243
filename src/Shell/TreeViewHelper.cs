using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF.Shell
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// Expands all TreeViewItems that are stored in the TreeView's Itemsource.
        /// Iteratively drills down into the TreeView collection and expands whever possible.
        /// </summary>
        public static void ExpandAll(this TreeView treeView)
        {
            ExpandSubContainers(treeView);
        }

        /// <summary>
        /// Recursively expand all TreeViewItems that are contained under the parent 
        /// TreeViewItem passed in as an argument.  If the Container is not loaded, need to add 
        /// an event handler for the Status change and recall the method when the Container is loaded.
        /// Normal case is Container already loaded and ExpandSubContainers can be called immediately.
        /// </summary>
        /// <param name="parentContainer">The TreeViewItem to expand</param>
        private static void ExpandSubContainers(ItemsControl parentContainer)
        {
            foreach (object item in parentContainer.Items)
            {
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (currentContainer != null && currentContainer.Items.Count > 0)
                {
                    currentContainer.IsExpanded = true;

                    if (currentContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        // defer the expand tree operation until the ItemContainerGenerator status is in "sync" with container children
                        // when generation is complete we remove the event handler, and call ExpandSubContainers
                        EventHandler eh = null;
                        eh = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                            {
                                ExpandSubContainers(currentContainer);
                                currentContainer.ItemContainerGenerator.StatusChanged -= eh;
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                    }
                    else
                    {
                        ExpandSubContainers(currentContainer);
                    }
                }
            }
        }
        /// <summary>
        /// Programmatically select an item in a TreeView by ensuring all the treeview nodes are expanded
        /// down only the necessary branch to select the item then sets the item into view and gives focus.
        /// </summary>
        /// <param name="treeView">TreeView containing item to select</param>
        /// <param name="item">object to select</param>  
        public static void SelectItem(this TreeView treeView, Object item)
        {
            ExpandAndSelectItem(treeView, item);
        }

        /// <summary>
        /// Recursively expand all TreeViewItems that are contained under the parent 
        /// TreeViewItem passed in as an argument while searching for the TreeViewItem 
        /// container holding the item to select.  Need to check if container not loaded
        /// and then register StatusChanged events.  The expansion ends in one of 3 conditions.
        /// 1) As soon as the item is found.
        /// 2) At the end of a branch where no subcontainers are found.
        /// 3) At the end of a branch where no matches are found and the containers are closed.
        /// </summary>
        /// <param name="parentContainer">The TreeViewItemtoexpand down to the select item</param>
        /// <param name="itemToSelect">The item to find and select</param>
        private static bool ExpandAndSelectItem(ItemsControl parentContainer, Object itemToSelect)
        {
            foreach (object item in parentContainer.Items)
            {
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (item == itemToSelect && currentContainer != null)
                {
                    //Select current item
                    currentContainer.IsSelected = true;
                    //Patch to ensure the item is brough into view.
                    currentContainer.BringIntoView();
                    currentContainer.Focus();

                    return true;
                }
            }
            foreach (object item in parentContainer.Items)
            {
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (currentContainer != null && currentContainer.Items.Count > 0)
                {
                    //Expand subtree containers
                    bool currentContainerWasExpanded = currentContainer.IsExpanded;
                    currentContainer.IsExpanded = true;

                    if (currentContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        // defer the expand tree operation until the ItemContainerGenerator status is in "sync" with container children
                        // when generation is complete we remove the event handler, and expand the container
                        EventHandler eh = null;
                        eh = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                            {
                                if (!ExpandAndSelectItem(currentContainer, itemToSelect))
                                {
                                    //No matches found 
                                    //Need to collapse the expanded containers that contain no matches
                                    currentContainer.IsExpanded = false;
                                }
                                currentContainer.ItemContainerGenerator.StatusChanged -= eh;
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                    }
                    else
                    {
                        if (!ExpandAndSelectItem(currentContainer, itemToSelect))
                        {
                            //No matches found 
                            //Need to collapse the expanded containers that contain no matches
                            currentContainer.IsExpanded = currentContainerWasExpanded;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

    }
}
