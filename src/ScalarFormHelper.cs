/*
 * Walks a WPF form and collects, in child order, the scalar ids bound to its visible controls,
 * each with the caption of the label before it. Controls carry their scalar Guid in Tag. The walk
 * descends into panels, expanders, headered controls, item lists, user controls exposing a
 * MasterPanel and hosted WinForms scalar list views. The public GetVisibleScalars then adds
 * required ids and strips excluded ones. VisibleScalarIds is the shared result list: it is rebuilt
 * on each public call and every add checks Contains, so an id appears at most once.
 */
using System;
using System.Windows;
using System.Collections.Generic;

using System.Windows.Controls;
using System.Windows.Media.Animation;

using CalroVex.Utils;

using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.General;
using System.Windows.Forms.Integration;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.CommonComponents.FormHelper
{
    public class WpfFormScalarExtracter : CScalarFormControlHelper, IWpfFormScalarExtracter
    {
        /// <summary>
        /// Null until a public GetVisibleScalars call creates it, so Contains and AddToList called
        /// earlier would throw.
        /// </summary>
        protected List<ScalarExtracted> VisibleScalarIds { get; set; }


        public WpfFormScalarExtracter(ScalarPool scalars, IVariablesHandler variablesHandler)
            : base(scalars, variablesHandler, variablesHandler.VariablePreferences, null, null, 0, null)
        {
        }


        /// <summary>
        /// Includes are appended after the walk and excludes are applied last, so an id in both
        /// lists ends up removed. Because ids are unique in the list, removing the first match
        /// removes the id entirely. A null list makes its foreach throw.
        /// </summary>
        public List<ScalarExtracted> GetVisibleScalars(Panel mainPanel, 
               List<Guid> mustIncludeScalarIds,
               List<Guid> mustExcludeScalarIds)
        {
            VisibleScalarIds = new List<ScalarExtracted>();
            GetVisibleScalars(mainPanel);

            foreach (Guid scalarId in mustIncludeScalarIds)
            {
                if (!Contains(scalarId))
                {
                    VisibleScalarIds.Add(new ScalarExtracted { ScalarId = scalarId});
                }
            }
            foreach (Guid scalarId in mustExcludeScalarIds)
            {
                int indexOfScalar = IndexOf(scalarId);
                if (indexOfScalar >= 0)
                {
                    VisibleScalarIds.RemoveAt(indexOfScalar);
                }
            }
            return VisibleScalarIds;
        }
    

        /// <summary>
        /// Anything that is not a Panel yields a new empty list rather than null.
        /// </summary>
        public List<ScalarExtracted> GetVisibleScalars(object mainPanel, 
               List<Guid> mustIncludeScalarIds,
               List<Guid> mustExcludeScalarIds)
        {
            VisibleScalarIds = new List<ScalarExtracted>();
            Panel panel = mainPanel as Panel;
            if (panel is not null)
            {
                VisibleScalarIds = GetVisibleScalars(panel, mustIncludeScalarIds, mustExcludeScalarIds);
            }

            return VisibleScalarIds;
        }

        /// <summary>
        /// The base version returns a new empty list. It is virtual so derived classes can supply
        /// ids, and nothing in this class calls it.
        /// </summary>
        public virtual List<System.Guid> GetProcedureMustExcludeScalarIds()
        {
            return new List<System.Guid>();
        }

        /// <summary>
        /// Only Visible children are visited. previousControl is the last visible sibling seen, so
        /// a value control picks up the caption of the label just before it. Expander is tested
        /// before HeaderedContentControl because it derives from it, and its non-panel content is
        /// treated as a possible WindowsFormsHost.
        /// </summary>
        private void GetVisibleScalars(Panel form)
        {
            FrameworkElement previousControl = null;
            foreach (FrameworkElement element in form.Children)
            {
                if (element.Visibility == Visibility.Visible)
                {
                    if (element is Panel)
                    {
                        GetVisibleScalars(element as Panel);
                    }
                    if (element is Expander)
                    {
                        Expander expander = element as Expander;
                        var content = expander.Content;
                        if (content is Panel)
                        {
                            GetVisibleScalars(content as Panel);
                        }
                        else
                        {
                            ProcessFormsHost(expander.Content);
                        }
                        Panel headerPanel = expander.Header as Panel;
                        if (headerPanel is not null)
                        {
                            GetVisibleScalars(headerPanel);
                        }
                    }
                    else if (element is HeaderedContentControl)
                    {
                        HeaderedContentControl headeredCtrl = element as HeaderedContentControl;
                        var content = headeredCtrl.Content;
                        if (content is Panel)
                        {
                            GetVisibleScalars(content as Panel);
                        }
                        else if (content is FrameworkElement)
                        {
                            GetVisibleScalars(content as FrameworkElement, previousControl);
                        }
                    }
                    else if (element is ItemsControl)
                    {
                        ItemsControl items = element as ItemsControl;
                        // Items are not checked for visibility, and all of them receive the same
                        // previousControl from the enclosing panel.
                        foreach (var item in items.Items)
                        {
                            if (item is Panel)
                            {
                                GetVisibleScalars(item as Panel);
                            }
                            else if (item is FrameworkElement)
                            {
                                GetVisibleScalars(item as FrameworkElement, previousControl);
                            }
                        }
                    }
                    else // user control
                    {
                        UserControl userControl = element as UserControl;
                        if (userControl is not null)
                        {
                            if (userControl.FindName("MasterPanel") != null)
                            {
                                GetVisibleScalars(userControl.FindName("MasterPanel") as Panel);
                            }
                            else
                            {
                                // This branch runs only when MasterPanel was not found, so the
                                // base ProcessUserControl finds nothing either; it has an effect
                                // only when overridden.
                                ProcessUserControl(userControl);
                            }
                        }
                    }
                    // Every visible element except buttons, containers included, is also tested as
                    // a linked value control itself.
                    if (element is not Button)
                    {
                        GetVisibleScalars(element, previousControl);
                    }
                    previousControl = element;
                }
            }
        }

        protected virtual void ProcessUserControl(UserControl control)
        {
            Panel panel = control.FindName("MasterPanel") as Panel;
            if (panel is not null)
            {
                GetVisibleScalars(panel);
            }
        }

        /// <summary>
        /// Only a WindowsFormsHost whose child is a SampleUserScalarListView contributes; all its
        /// scalars are added without caption text.
        /// </summary>
        private void ProcessFormsHost(object content)
        {
            WindowsFormsHost host = content as WindowsFormsHost;
            if (host is not null)
            {
                CalroVex.CommonComponents.FormHelper.ScalarView.SampleUserScalarListView scalarListView =
                    host.Child as CalroVex.CommonComponents.FormHelper.ScalarView.SampleUserScalarListView;
                if (scalarListView is not null)
                {
                    ProcessScalarListView(scalarListView);
                }
            }
        }

        private void ProcessScalarListView(CalroVex.CommonComponents.FormHelper.ScalarView.SampleUserScalarListView scalarListView)
        {
            List<CalroVex.CommonComponents.FormHelper.ScalarView.ScalarWrapper> scalars = scalarListView.GetScalars();
            foreach (var scalar in scalars)
            {
                if (!Contains(scalar.Scalar.Id))
                {
                    VisibleScalarIds.Add(new ScalarExtracted { ScalarId = scalar.Scalar.Id });
                }
            }
        }

        private void GetVisibleScalars(FrameworkElement control, FrameworkElement previousControl)
        {
            // A linked control with no Tag is skipped, and a Tag that is not a Guid makes the cast
            // throw. Controls whose name ends in the descriptor or unit marker are companions of a
            // value control and are skipped, as are empty Guids.
            if (ControlIsLinked(control.Name) && control.Tag is not null)
            {
                char lastChar = control.Name.ToLower()[control.Name.Length - 1];
                if (lastChar == DescriptorMarker ||
                    lastChar == UnitMarker)
                    return;

                Guid scalarId = (Guid)control.Tag;
                if (scalarId != Guid.Empty)
                {
                    if (!Contains(scalarId))
                    {
                        string text = null;
                        CheckBox checkBox = control as CheckBox;
                        // Check boxes carry their own caption, so Text stays null and
                        // ExtractNameAndValueFromScalar later falls back to the variable's name.
                        if (checkBox is null)
                        {
                            text = GetTextFromPreviousControl(previousControl);
                        }
                        VisibleScalarIds.Add(new ScalarExtracted { ScalarId = scalarId, Text = text });
                    }
                }
            }
        }

        /// <summary>
        /// Returns a TextBlock's Text, or a Label's Content when it is a string; a control named
        /// "LabelTo" or of any other type gives null.
        /// </summary>
        private static string GetTextFromPreviousControl(FrameworkElement previousControl)
        {
            string text = null;
            if (previousControl is not null)
            {
                if (previousControl.Name != "LabelTo")
                {
                    TextBlock textBlock = previousControl as TextBlock;
                    if (textBlock is not null)
                    {
                        text = textBlock.Text;
                    }
                    else
                    {
                        Label label = previousControl as Label;
                        if (label is not null)
                        {
                            text = label.Content as string;
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Lets derived classes append their own entries, skipping ids already present so
        /// uniqueness holds.
        /// </summary>
        protected void AddToList(IEnumerable<ScalarExtracted> visibleParameters)
        {
            foreach (ScalarExtracted extracted in visibleParameters)
            {
                if (!Contains(extracted.ScalarId))
                {
                    VisibleScalarIds.Add(extracted);
                }
            }
        }

        /// <summary>
        /// Linear scan over the list; each add costs O(n), so a full walk is quadratic in the
        /// number of scalars.
        /// </summary>
        protected bool Contains(Guid scalarId)
        {
            bool found = false;
            foreach (ScalarExtracted e in VisibleScalarIds)
            {
                if (e.ScalarId == scalarId)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the position of the first entry with the id, or -1 when it is absent.
        /// </summary>
        private int IndexOf(Guid scalarId)
        {
            int indexOf = -1;
            for (int i = 0; i < VisibleScalarIds.Count; i++)
            {
                ScalarExtracted e = VisibleScalarIds[i];
                if (e.ScalarId == scalarId)
                {
                    indexOf = i;
                    break;
                }
            }
            return indexOf;
        }
    }
}
