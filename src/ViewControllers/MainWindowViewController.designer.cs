using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    partial class MainWindowViewController
    {
        [Outlet]
        AppKit.NSView bottomBarView { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint cstr_splitViewToSuperviewBottom { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint cstr_splitViewToSuperviewLeading { get; set; }

        [Outlet]
        VectorEditor.Mac.Views.DrawingView DrawingView { get; set; }

        [Outlet]
        AppKit.NSMenu drawingViewContextMenu { get; set; }

        [Outlet]
        VectorEditor.Mac.Views.NormalModeRightPanelView normalModeRightPanelView { get; set; }

        [Outlet]
        AppKit.NSStackView quickColorsStackView { get; set; }

        [Outlet]
        AppKit.NSTextField selectionAngleValue { get; set; }

        [Outlet]
        AppKit.NSTextField selectionXValue { get; set; }

        [Outlet]
        AppKit.NSTextField selectionYValue { get; set; }

        [Outlet]
        AppKit.NSView tipBGHackView { get; set; }

        [Outlet]
        AppKit.NSTextField tipText { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonArc { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonArray { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonAutoLine { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonBezier { get; set; }

        [Outlet]
        VectorEditor.Mac.Controls.FlatImageRadioButton toolButtonCircularArray { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonEditPaths { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonEllipse { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonEquation { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonPolygon { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonPolyline { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonRect { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonSelectAndMove { get; set; }

        [Outlet]
        AppKit.NSStackView toolButtonsStackView { get; set; }

        [Outlet]
        AppKit.NSButton toolButtonText { get; set; }

        [Outlet]
        AppKit.NSStepper zoomStepper { get; set; }

        [Outlet]
        AppKit.NSTextField zoomValue { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (toolButtonCircularArray != null)
            {
                toolButtonCircularArray.Dispose();
                toolButtonCircularArray = null;
            }

            if (bottomBarView != null)
            {
                bottomBarView.Dispose();
                bottomBarView = null;
            }

            if (cstr_splitViewToSuperviewBottom != null)
            {
                cstr_splitViewToSuperviewBottom.Dispose();
                cstr_splitViewToSuperviewBottom = null;
            }

            if (cstr_splitViewToSuperviewLeading != null)
            {
                cstr_splitViewToSuperviewLeading.Dispose();
                cstr_splitViewToSuperviewLeading = null;
            }

            if (DrawingView != null)
            {
                DrawingView.Dispose();
                DrawingView = null;
            }

            if (drawingViewContextMenu != null)
            {
                drawingViewContextMenu.Dispose();
                drawingViewContextMenu = null;
            }

            if (normalModeRightPanelView != null)
            {
                normalModeRightPanelView.Dispose();
                normalModeRightPanelView = null;
            }

            if (quickColorsStackView != null)
            {
                quickColorsStackView.Dispose();
                quickColorsStackView = null;
            }

            if (selectionAngleValue != null)
            {
                selectionAngleValue.Dispose();
                selectionAngleValue = null;
            }

            if (selectionXValue != null)
            {
                selectionXValue.Dispose();
                selectionXValue = null;
            }

            if (selectionYValue != null)
            {
                selectionYValue.Dispose();
                selectionYValue = null;
            }

            if (tipBGHackView != null)
            {
                tipBGHackView.Dispose();
                tipBGHackView = null;
            }

            if (tipText != null)
            {
                tipText.Dispose();
                tipText = null;
            }

            if (toolButtonArc != null)
            {
                toolButtonArc.Dispose();
                toolButtonArc = null;
            }

            if (toolButtonArray != null)
            {
                toolButtonArray.Dispose();
                toolButtonArray = null;
            }

            if (toolButtonAutoLine != null)
            {
                toolButtonAutoLine.Dispose();
                toolButtonAutoLine = null;
            }

            if (toolButtonBezier != null)
            {
                toolButtonBezier.Dispose();
                toolButtonBezier = null;
            }

            if (toolButtonEditPaths != null)
            {
                toolButtonEditPaths.Dispose();
                toolButtonEditPaths = null;
            }

            if (toolButtonEllipse != null)
            {
                toolButtonEllipse.Dispose();
                toolButtonEllipse = null;
            }

            if (toolButtonEquation != null)
            {
                toolButtonEquation.Dispose();
                toolButtonEquation = null;
            }

            if (toolButtonPolygon != null)
            {
                toolButtonPolygon.Dispose();
                toolButtonPolygon = null;
            }

            if (toolButtonPolyline != null)
            {
                toolButtonPolyline.Dispose();
                toolButtonPolyline = null;
            }

            if (toolButtonRect != null)
            {
                toolButtonRect.Dispose();
                toolButtonRect = null;
            }

            if (toolButtonSelectAndMove != null)
            {
                toolButtonSelectAndMove.Dispose();
                toolButtonSelectAndMove = null;
            }

            if (toolButtonsStackView != null)
            {
                toolButtonsStackView.Dispose();
                toolButtonsStackView = null;
            }

            if (toolButtonText != null)
            {
                toolButtonText.Dispose();
                toolButtonText = null;
            }

            if (zoomStepper != null)
            {
                zoomStepper.Dispose();
                zoomStepper = null;
            }

            if (zoomValue != null)
            {
                zoomValue.Dispose();
                zoomValue = null;
            }
        }
    }
}
