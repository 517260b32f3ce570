/*
 * Builds a quality-control rule as a row of words and clickable links inside the Panel StackPanel,
 * from a '|'-separated template supplied by the rule's Item. Tokens "0" to "9" become text blocks
 * bound to one property view model of QCRuleViewModel; every other token is shown as plain text. A
 * link whose popup view model type has a context menu resource opens that menu on left click. A
 * link whose type has a popup resource gets that popup added to the panel and opened on mouse up.
 * The panel is rebuilt whenever the DataContext changes or the current rule raises
 * RuleTemplateChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl;

namespace Brimerel.MIP.UI.SessionModule.Result.UserControls.QualityControl
{
    /// <summary>
    /// Interaction logic for QCRuleControl.xaml
    /// </summary>
    public partial class QCRuleControl : UserControl
    {
        public QCRuleControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the RuleTemplateChanged subscription from the old rule to the new one so only the
        /// rule now shown can trigger a rebuild, then rebuilds; a null or non-rule value on either
        /// side is skipped.
        /// </summary>
        private void Panel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldQCRuleViewModel = e.OldValue as QCRuleViewModel;
            var newQCRuleViewModel = e.NewValue as QCRuleViewModel;

            if (oldQCRuleViewModel != null)
            {
                oldQCRuleViewModel.RuleTemplateChanged -= this.OnRuleTemplateChanged;
            }
            if (newQCRuleViewModel != null)
            {
                newQCRuleViewModel.RuleTemplateChanged += this.OnRuleTemplateChanged;
            }

            this.GenerateTemplateControls();
        }

        private void OnRuleTemplateChanged(object sender, EventArgs e)
        {
            this.GenerateTemplateControls();
        }

        private void GenerateTemplateControls()
        {
            // Reads the control's own DataContext; a null or non-rule DataContext leaves the panel
            // empty after the clear.
            var qcRuleViewModel = this.DataContext as QCRuleViewModel;
            var panel = this.FindName("Panel") as StackPanel;
            // Clearing first keeps a rebuild from stacking a second copy of the words, and also
            // removes popups added by CreatePopup on the previous build.
            panel.Children.Clear();
            string qcRuleTemplate = qcRuleViewModel?.Item.GetQCRuleTemplate();
            if (string.IsNullOrEmpty(qcRuleTemplate))
            {
                return;
            }

            // LinkStyle is looked up once per build and shared by every link.
            var linkStyle = this.Resources["LinkStyle"] as Style;

            // Example: template "1|is|2|3" gives links for XFactor, Comparison and LowerLimit
            // around the plain word "is". Split keeps empty pieces, so "a||b" adds an empty
            // TextBlock between a and b.
            foreach (var templatePlaceholder in qcRuleTemplate.Split('|'))
            {
                this.AddPanelChild(qcRuleViewModel, panel, templatePlaceholder, linkStyle);
            }
        }

        private void AddPanelChild(QCRuleViewModel rule, StackPanel panel, string templatePlaceholder, Style linkStyle)
        {
            string bindingPath;

            FrameworkElement child;
            // Only a token found in _templatePlaceHolderLinkBindingMap becomes a link; the match
            // is exact, so " 1" or "10" stays literal text.
            if (_templatePlaceHolderLinkBindingMap.TryGetValue(templatePlaceholder, out bindingPath))
            {
                child = this.CreateLinkTextBlock(rule, bindingPath, panel, linkStyle);
            }
            else
            {
                child = new TextBlock
                {
                    Text = templatePlaceholder
                };
            }

            // Every child, link or text, gets 4 units of right margin as spacing from its
            // neighbour.
            child.Margin = new Thickness(0, 0, 4, 0);
            panel.Children.Add(child);
        }

        private TextBlock CreateLinkTextBlock(QCRuleViewModel rule, string bindingPath, StackPanel panel, Style style)
        {
            var textBlock = new TextBlock
            {
                Style = style
            };

            // With no source, a binding on DataContext resolves against the parent's DataContext,
            // so once the block sits in the panel its DataContext is the rule's property named by
            // bindingPath, for example rule.XFactor for token "1"; Text and Tooltip then bind to
            // that property view model.
            textBlock.SetBinding(DataContextProperty, new Binding(bindingPath));
            textBlock.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            textBlock.SetBinding(ToolTipProperty, new Binding("Tooltip"));

            // Both are tried and their results ignored; with the maps as they stand a popup type
            // is in at most one of them, so a link gets a menu, a popup, or neither.
            this.CreateContextMenu(textBlock, rule, bindingPath);
            this.CreatePopup(textBlock, rule, bindingPath, panel);

            return textBlock;
        }

        private bool CreateContextMenu(TextBlock textBlock, QCRuleViewModel rule, string bindingPath)
        {
            // The property is read once by reflection at build time, so the menu chosen follows
            // the popup type the rule holds now; the name must exist on QCRuleViewModel and hold a
            // QCRulePropertyViewModel.
            var qcRulePropertyViewModel = typeof(QCRuleViewModel).GetProperty(bindingPath).GetValue(rule) as QCRulePropertyViewModel;
            var popupViewModel = qcRulePropertyViewModel.Popup;
            // A property with no popup view model stays a link without a menu.
            if (popupViewModel == null)
            {
                return false;
            }

            string contextMenuKey;
            if (!_popupViewModelToContextMenuMap.TryGetValue(popupViewModel.GetType(), out contextMenuKey))
            {
                return false;
            }

            // The menu comes from this control's resources under the key mapped from the popup
            // type, and is placed below the link.
            textBlock.ContextMenu = this.Resources[contextMenuKey] as ContextMenu;
            textBlock.ContextMenu.PlacementTarget = textBlock;
            ContextMenuService.SetPlacement(textBlock, PlacementMode.Bottom);
            // Left-button release opens the menu directly, in addition to the usual right-click
            // opening a ContextMenu gets.
            textBlock.MouseLeftButtonUp += (s, e) => ((TextBlock) s).ContextMenu.IsOpen = true;

            return true;
        }

        private bool CreatePopup(TextBlock textBlock, QCRuleViewModel rule, string bindingPath, StackPanel panel)
        {
            var qcRulePropertyViewModel = typeof(QCRuleViewModel).GetProperty(bindingPath).GetValue(rule) as QCRulePropertyViewModel;
            var popupViewModel = qcRulePropertyViewModel.Popup;
            if (popupViewModel == null)
            {
                return false;
            }

            string popupKey;
            if (!_popupViewModelToPopupMap.TryGetValue(popupViewModel.GetType(), out popupKey))
            {
                return false;
            }

            // An entry mapped to an empty key also counts as no popup.
            if (string.IsNullOrEmpty(popupKey))
            {
                return false;
            }

            // The popup resource gets the popup view model as DataContext and is anchored below
            // the link; OnPopupOpened relies on PlacementTarget being this text block.
            var popup = this.Resources[popupKey] as Popup;
            popup.DataContext = popupViewModel;
            popup.PlacementTarget = textBlock;
            popup.Placement = PlacementMode.Bottom;

            // The popup is rendered in the visual tree in place to establish the popup DataContext properly.
            panel.Children.Add(popup);

            // MouseUp fires for any mouse button, so releasing any button on the link opens the
            // popup through OnPopupLinkClicked.
            textBlock.MouseUp += this.OnPopupLinkClicked;

            return true;
        }

        /// <summary>
        /// Finds the link through PlacementTarget and tells its property view model that the popup
        /// opened.
        /// </summary>
        private void OnPopupOpened(object sender, EventArgs e)
        {
            var popup = sender as Popup;
            var textBlock = popup.PlacementTarget as TextBlock;
            var qcRulePropertyViewModel = textBlock.DataContext as QCRulePropertyViewModel;
            qcRulePropertyViewModel.OnPopupOpened();
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
        }

        private void OnPopupPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter is acted on: it closes the popup view model found as the Border's
            // DataContext, passing true; other keys go on to the popup's controls.
            if (e.Key != Key.Return)
            {
                return;
            }

            // ReSharper disable once PossibleNullReferenceException
            ((sender as Border).DataContext as IQCRulePropertyPopupViewModel).Close(true);
        }

        /// <summary>
        /// Unlike CreatePopup, reads the popup view model through the link's bound DataContext at
        /// click time, then resolves the same key and opens that popup resource.
        /// </summary>
        private void OnPopupLinkClicked(object sender, RoutedEventArgs e)
        {
            var popupViewModel = ((sender as TextBlock).DataContext as QCRulePropertyViewModel).Popup;

            string popupKey;
            if (!_popupViewModelToPopupMap.TryGetValue(popupViewModel.GetType(), out popupKey))
            {
                return;
            }

            if (string.IsNullOrEmpty(popupKey))
            {
                return;
            }

            // ReSharper disable once PossibleNullReferenceException
            (this.Resources[popupKey] as Popup).IsOpen = true;
        }

        /// <summary>
        /// Maps template tokens to QCRuleViewModel property names; each name serves both as a
        /// binding path and for the reflection lookup, so it must match a public property exactly.
        /// </summary>
        private static Dictionary<string, string> _templatePlaceHolderLinkBindingMap = new Dictionary<string, string>
        {
            { "0", "Subject" },
            { "1", "XFactor" },
            { "2", "Comparison" },
            { "3", "LowerLimit" },
            { "4", "UpperLimit" },
            { "5", "YFactor" },
            { "6", "MaxDeviation" },
            { "7", "Order" },
            { "8", "CenterPoint" },
            { "9", "R2Limit" }
        };

        /// <summary>
        /// Popup view model types that get a context menu instead of a popup; the values are
        /// resource keys in this control.
        /// </summary>
        private static Dictionary<Type, string> _popupViewModelToContextMenuMap = new Dictionary<Type, string>
        {
            { typeof (SubjectPopupViewModel), "SubjectContextMenu" },
            { typeof (ComparisonPopupViewModel), "ComparisonContextMenu" }
        };

        /// <summary>
        /// Popup view model types that get a popup resource; both XFactor types share the
        /// XFactorPopup resource, and no type here also appears in the context menu map.
        /// </summary>
        private static Dictionary<Type, string> _popupViewModelToPopupMap = new Dictionary<Type, string>
        {
            { typeof (XFactorPopupViewModel), "XFactorPopup" },
            { typeof (XFactorFormulaPopupViewModel), "XFactorPopup" },
            { typeof (YFactorPopupViewModel), "YFactorPopup" },
            { typeof (LowerLimitPopupViewModel), "LowerLimitPopup" },
            { typeof (UpperLimitPopupViewModel), "UpperLimitPopup" },
            { typeof (MaxDeviationPopupViewModel), "MaxDeviationPopup" },
            { typeof (R2LimitPopupViewModel), "R2LimitPopup" },
            { typeof (CenterPointPopupViewModel), "CenterPointPopup" },
            { typeof (OrderPopupViewModel), "OrderPopup" }
        };
    }
}
