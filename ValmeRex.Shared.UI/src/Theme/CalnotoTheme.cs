/*
 * Defines the single MudBlazor theme used by the app: light and dark palettes, typography and
 * layout sizes, exposed through the static Default instance. Default is built once by the static
 * initializer, which calls the three builder methods. Those builders read the font-stack arrays
 * declared above Default. Static initializers run in textual order, so moving Default above those
 * fields would leave the stacks null when typography is built.
 */
using MudBlazor;

namespace ValmeRex.Shared.UI.Theme;

/// <summary>Default theme.</summary>
public static class CalnotoTheme
{
    /// <summary>
    /// Font families in priority order; the browser uses the first installed one and ends at
    /// generic sans-serif. This stack is used by the Default, Subtitle, Body, Button, Caption and
    /// Overline styles.
    /// </summary>
    private static readonly string[] BodyFontStack =
        ["Inter", "Cairo", "-apple-system", "BlinkMacSystemFont", "Segoe UI", "sans-serif"];

    /// <summary>
    /// Used by the headings H1 to H6. It differs from the body stack only by inserting Tajawal
    /// before Cairo.
    /// </summary>
    private static readonly string[] DisplayFontStack =
        ["Inter", "Tajawal", "Cairo", "-apple-system", "BlinkMacSystemFont", "Segoe UI", "sans-serif"];

    /// <summary>
    /// Monospace fallbacks, ending at the generic monospace family.
    /// </summary>
    private static readonly string[] MonoFontStack =
        ["JetBrains Mono", "ui-monospace", "SFMono-Regular", "Menlo", "Consolas", "monospace"];

    /// <summary>
    /// The theme is built once on first use of the class. Its properties have setters, so a change
    /// made through Default is seen by every consumer of the shared instance. Layout values are CSS
    /// length strings: both drawers are 264px wide and the app bar is 60px tall.
    /// </summary>
    public static MudTheme Default { get; } = new()
    {
        PaletteLight = BuildLightPalette(),
        PaletteDark = BuildDarkPalette(),
        Typography = BuildTypography(),
        LayoutProperties = new LayoutProperties
        {
            DefaultBorderRadius = "4px",
            DrawerWidthLeft = "264px",
            DrawerWidthRight = "264px",
            AppbarHeight = "60px"
        }
    };

    /// <summary>
    /// Light mode puts near-black text (#0d1217) on a tinted near-white Background (#f7fbff), with
    /// a pure white Surface, drawer and app bar. Translucent values are rgba(13, 18, 23, a), which
    /// is #0d1217 (0x0d = 13, 0x12 = 18, 0x17 = 23) at alpha a. Disabled text (0.38), disabled
    /// actions (0.26), hover (0.04) and table stripes (0.02) therefore darken whatever lies beneath
    /// by that fraction. Hex values repeat across roles: #727b86 is SecondaryLighten, DrawerIcon,
    /// ActionDefault and GrayDefault, so retuning a neutral means editing every use. Warning is the
    /// only color here with dark contrast text.
    /// </summary>
    private static PaletteLight BuildLightPalette() => new()
    {
        // Brand anchor: azure blue
        Primary = "#003c90",
        PrimaryDarken = "#002c71",
        PrimaryLighten = "#6192df",
        PrimaryContrastText = "#ffffff",

        // Neutrals / structure
        Secondary = "#323c46",
        SecondaryDarken = "#1b222a",
        SecondaryLighten = "#727b86",
        SecondaryContrastText = "#ffffff",

        Tertiary = "#324257",
        TertiaryContrastText = "#ffffff",

        // Status colors
        Success = "#006a63",
        SuccessDarken = "#00514c",
        SuccessLighten = "#6cb0a9",
        SuccessContrastText = "#ffffff",

        Warning = "#f59e0b",
        WarningDarken = "#c07a00",
        WarningLighten = "#ffc466",
        WarningContrastText = "#1b222a",

        Error = "#e11d48",
        ErrorDarken = "#b10d35",
        ErrorLighten = "#ff7a87",
        ErrorContrastText = "#ffffff",

        Info = "#1f5d96",
        InfoDarken = "#174778",
        InfoLighten = "#7ca5cd",
        InfoContrastText = "#ffffff",

        // Base
        Black = "#05080b",
        White = "#ffffff",

        // Background & Surface
        Background = "#f7fbff",
        BackgroundGray = "#eff4f9",
        Surface = "#ffffff",

        // MudBlazor-specific
        DrawerBackground = "#ffffff",
        DrawerText = "#0d1217",
        DrawerIcon = "#727b86",
        AppbarBackground = "#ffffff",
        AppbarText = "#0d1217",

        // Text colors
        TextPrimary = "#0d1217",
        TextSecondary = "#4f5964",
        TextDisabled = "rgba(13, 18, 23, 0.38)",

        // Action colors
        ActionDefault = "#727b86",
        ActionDisabled = "rgba(13, 18, 23, 0.26)",
        ActionDisabledBackground = "rgba(13, 18, 23, 0.06)",

        // Divider colors
        Divider = "#dee5ed",
        DividerLight = "#e7eef4",

        // Table specific
        TableLines = "#e7eef4",
        TableStriped = "rgba(13, 18, 23, 0.02)",
        TableHover = "rgba(13, 18, 23, 0.04)",

        // Miscellaneous
        LinesDefault = "#dee5ed",
        LinesInputs = "#cad2db",
        HoverOpacity = 0.04,
        RippleOpacity = 0.1,
        RippleOpacitySecondary = 0.2,
        BorderOpacity = 1.0,

        // Gray family
        GrayDefault = "#727b86",
        GrayLight = "#9da6af",
        GrayLighter = "#cad2db",
        GrayDark = "#323c46",
        GrayDarker = "#1b222a",

        // Overlay opacities
        OverlayDark = "rgba(13, 18, 23, 0.5)",
        OverlayLight = "rgba(255, 255, 255, 0.7)"
    };

    /// <summary>
    /// Dark mode flips the neutral scale. Background is #05080b, and Surface, drawer and app bar
    /// take #0d1217 (the light TextPrimary), while text uses #f7fbff (the light Background). Brand
    /// and status colors are lighter tints, and each contrast text becomes #05080b to stay readable
    /// on them. Translucent values switch to rgba(247, 251, 255, a), which is #f7fbff, with
    /// somewhat higher alphas than light mode, such as disabled text at 0.45 against 0.38. The gray
    /// family is inverted, so GrayDarker is the lightest gray here.
    /// </summary>
    private static PaletteDark BuildDarkPalette() => new()
    {
        // Brand anchor: lightened azure for dark surfaces
        Primary = "#5283d0",
        PrimaryDarken = "#355fa1",
        PrimaryLighten = "#8cbaff",
        PrimaryContrastText = "#05080b",

        // Neutrals / structure
        Secondary = "#cad2db",
        SecondaryDarken = "#9da6af",
        SecondaryLighten = "#dee5ed",
        SecondaryContrastText = "#05080b",

        Tertiary = "#93a6bf",
        TertiaryContrastText = "#05080b",

        // Status colors
        Success = "#80cac2",
        SuccessDarken = "#569790",
        SuccessLighten = "#a5e8e0",
        SuccessContrastText = "#05080b",

        Warning = "#ffd168",
        WarningDarken = "#df9839",
        WarningLighten = "#ffe085",
        WarningContrastText = "#05080b",

        Error = "#ff929d",
        ErrorDarken = "#e6646f",
        ErrorLighten = "#ffb2b9",
        ErrorContrastText = "#05080b",

        Info = "#6da3d0",
        InfoDarken = "#4884b4",
        InfoLighten = "#9bbedf",
        InfoContrastText = "#05080b",

        // Base
        Black = "#05080b",
        White = "#f7fbff",

        // Background & Surface
        Background = "#05080b",
        BackgroundGray = "#0d1217",
        Surface = "#0d1217",

        // MudBlazor-specific
        DrawerBackground = "#0d1217",
        DrawerText = "#f7fbff",
        DrawerIcon = "#dee5ed",
        AppbarBackground = "#0d1217",
        AppbarText = "#f7fbff",

        // Text colors
        TextPrimary = "#f7fbff",
        TextSecondary = "#cad2db",
        TextDisabled = "rgba(247, 251, 255, 0.45)",

        // Action colors
        ActionDefault = "#dee5ed",
        ActionDisabled = "rgba(247, 251, 255, 0.30)",
        ActionDisabledBackground = "rgba(247, 251, 255, 0.08)",

        // Divider colors
        Divider = "#1b222a",
        DividerLight = "#323c46",

        // Table specific
        TableLines = "#1b222a",
        TableStriped = "rgba(247, 251, 255, 0.02)",
        TableHover = "rgba(247, 251, 255, 0.04)",

        // Miscellaneous
        LinesDefault = "#1b222a",
        LinesInputs = "#4f5964",
        HoverOpacity = 0.05,
        RippleOpacity = 0.1,
        RippleOpacitySecondary = 0.2,
        BorderOpacity = 1.0,

        // Gray family
        GrayDefault = "#dee5ed",
        GrayLight = "#9da6af",
        GrayLighter = "#727b86",
        GrayDark = "#cad2db",
        GrayDarker = "#eff4f9",

        // Overlay opacities
        OverlayDark = "rgba(0, 0, 0, 0.6)",
        OverlayLight = "rgba(13, 18, 23, 0.7)"
    };

    /// <summary>
    /// Sizes are rem strings relative to the root font size. With a 16px root, H1 is 2.25 × 16 =
    /// 36px and Caption is .75 × 16 = 12px. Line heights are unitless ratios, chosen so several
    /// lines land on whole pixels: H1 36 × 1.222 ≈ 44px, H2 28 × 1.286 ≈ 36px, H3 24 × 1.333 ≈
    /// 32px. Button sets TextTransform to none, so labels keep their casing, while Overline is
    /// uppercased with wide 0.08em tracking. Default and Body1 hold identical values.
    /// </summary>
    private static Typography BuildTypography() => new()
    {
        Default = new DefaultTypography
        {
            FontFamily = BodyFontStack,
            FontSize = "1rem",
            FontWeight = "400",
            LineHeight = "1.5",
            LetterSpacing = "0"
        },
        H1 = new H1Typography
        {
            FontFamily = DisplayFontStack,
            FontSize = "2.25rem",
            FontWeight = "700",
            LineHeight = "1.222",
            LetterSpacing = "-0.02em"
        },
        H2 = new H2Typography
        {
            FontFamily = DisplayFontStack,
            FontSize = "1.75rem",
            FontWeight = "600",
            LineHeight = "1.286",
            LetterSpacing = "-0.01em"
        },
        H3 = new H3Typography
        {
            FontFamily = DisplayFontStack,
            FontSize = "1.5rem",
            FontWeight = "600",
            LineHeight = "1.333",
            LetterSpacing = "-0.01em"
        },
        H4 = new H4Typography
        {
            FontFamily = DisplayFontStack,
            FontSize = "1.25rem",
            FontWeight = "600",
            LineHeight = "1.4",
            LetterSpacing = "0"
        },
        H5 = new H5Typography
        {
            FontFamily = DisplayFontStack,
            FontSize = "1.125rem",
            FontWeight = "600",
            LineHeight = "1.4",
            LetterSpacing = "0"
        },
        H6 = new H6Typography
        {
            FontFamily = DisplayFontStack,
            FontSize = "1rem",
            FontWeight = "600",
            LineHeight = "1.5",
            LetterSpacing = "0"
        },
        Subtitle1 = new Subtitle1Typography
        {
            FontFamily = BodyFontStack,
            FontSize = ".9375rem",
            FontWeight = "500",
            LineHeight = "1.5",
            LetterSpacing = "0"
        },
        Subtitle2 = new Subtitle2Typography
        {
            FontFamily = BodyFontStack,
            FontSize = ".8125rem",
            FontWeight = "600",
            LineHeight = "1.5",
            LetterSpacing = "0"
        },
        Body1 = new Body1Typography
        {
            FontFamily = BodyFontStack,
            FontSize = "1rem",
            FontWeight = "400",
            LineHeight = "1.5",
            LetterSpacing = "0"
        },
        Body2 = new Body2Typography
        {
            FontFamily = BodyFontStack,
            FontSize = ".875rem",
            FontWeight = "400",
            LineHeight = "1.43",
            LetterSpacing = "0"
        },
        Button = new ButtonTypography
        {
            FontFamily = BodyFontStack,
            FontSize = ".875rem",
            FontWeight = "600",
            LineHeight = "1.4",
            LetterSpacing = "0",
            TextTransform = "none"
        },
        Caption = new CaptionTypography
        {
            FontFamily = BodyFontStack,
            FontSize = ".75rem",
            FontWeight = "500",
            LineHeight = "1.333",
            LetterSpacing = "0.01em"
        },
        Overline = new OverlineTypography
        {
            FontFamily = BodyFontStack,
            FontSize = ".75rem",
            FontWeight = "600",
            LineHeight = "1.333",
            LetterSpacing = "0.08em",
            TextTransform = "uppercase"
        }
    };
}
