using System;

namespace ValteVik.Windows.Project;

/// <summary>Calculates the bounded project-window pane widths in DIPs.</summary>
public readonly record struct DocumentWorkspaceLayout(
    double Steps = DocumentWorkspaceLayout.DefaultSteps,
    double Canvas = 0,
    double Inspector = DocumentWorkspaceLayout.DefaultInspector) {
    /// <summary>Gets the optimal default step-list width.</summary>
    public const double DefaultSteps = 208;

    /// <summary>Gets the optimal default inspector width.</summary>
    public const double DefaultInspector = 272;

    /// <summary>Gets the width occupied by one pane divider.</summary>
    public const double DividerWidth = 8;

    const double MinimumSteps = 188;
    const double MinimumInspector = 248;
    const double MaximumSteps = 280;
    const double MaximumInspector = 340;
    const double MinimumCanvas = 400;
    const double CompactCanvas = 152;

    /// <summary>Gets whether the two dividers leave room to move a pane.</summary>
    public bool CanResize => this.Steps + this.Canvas + this.Inspector > (MinimumCanvas + MinimumSteps + MinimumInspector);

    /// <summary>Fits all panes inside a host width, retaining the canvas when possible.</summary>
    public static DocumentWorkspaceLayout Fit(double width, double desiredSteps = DefaultSteps, double desiredInspector = DefaultInspector) {
        double available = Math.Max(0, width - (DividerWidth * 2)), chromeWidth = MinimumSteps + MinimumInspector;
        // The canvas gets what remains after the minimum side panes, capped at 400 and floored at
        // 152, or at all of the available width when that is less. For width 1000, available is
        // 984, the canvas is 400 and the chrome is 584.
        double canvas = Math.Clamp(available - chromeWidth, Math.Min(CompactCanvas, available), MinimumCanvas);
        double chrome = available - canvas;
        if (chrome < chromeWidth) {
            // The side panes cannot reach their minimums here, so they split the chrome 188:248.
            // With 348 DIPs of chrome, the step list gets about 150.
            double steps = chrome * MinimumSteps / chromeWidth;
            return new DocumentWorkspaceLayout(steps, canvas, chrome - steps);
        }
        double desiredStepWidth = Math.Clamp(desiredSteps, MinimumSteps, MaximumSteps), desiredInspectorWidth = Math.Clamp(desiredInspector, MinimumInspector, MaximumInspector);
        // Desired widths that overflow the chrome shrink toward their minimums by one shared
        // scale, and the inspector takes the rest. With 584 DIPs of chrome and widths of 280 and
        // 340, the scale is 148/184, which gives about 262 and 322.
        if (desiredStepWidth + desiredInspectorWidth > chrome) {
            double scale = (chrome - chromeWidth) / (desiredStepWidth + desiredInspectorWidth - chromeWidth);
            desiredStepWidth = MinimumSteps + (desiredStepWidth - MinimumSteps) * scale;
            desiredInspectorWidth = chrome - desiredStepWidth;
        }
        // The canvas takes the leftover, so the three panes always sum to the available width.
        return new DocumentWorkspaceLayout(desiredStepWidth, available - desiredStepWidth - desiredInspectorWidth, desiredInspectorWidth);
    }

    /// <summary>Resizes one pane and move-clamps the other against the 400 DIP canvas minimum.</summary>
    public DocumentWorkspaceLayout Resize(bool stepsPane, double requestedWidth) {
        double chrome = this.Steps + this.Canvas + this.Inspector;
        // Layouts with no more than 836 DIPs of content are returned unchanged.
        if (!this.CanResize) { return this; }
        if (stepsPane) {
            // The maximum is floored at the minimum so the Clamp below never gets a maximum under
            // its minimum. The canvas absorbs the change, so the total width stays fixed.
            double maximum = Math.Max(MinimumSteps, Math.Min(MaximumSteps, chrome - this.Inspector - MinimumCanvas));
            double steps = Math.Clamp(requestedWidth, MinimumSteps, maximum);
            return this with { Steps = steps, Canvas = chrome - steps - this.Inspector };
        }
        double inspectorMaximum = Math.Max(MinimumInspector, Math.Min(MaximumInspector, chrome - this.Steps - MinimumCanvas));
        double inspector = Math.Clamp(requestedWidth, MinimumInspector, inspectorMaximum);
        return this with { Canvas = chrome - this.Steps - inspector, Inspector = inspector };
    }
}
