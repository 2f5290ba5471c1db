/*
 * Shows a hover popup in the Feather text editor that combines the active lint messages with
 * metadata about the name under the mouse. Setup hooks the editor's mouse and key events once per
 * view and builds one popup window holding a message panel and a shared metadata panel.
 * OnPanelMouseOver runs a short hover timer, then UpdateMetadataContent and ResolveMetadata pick
 * one tooltip frame and call its Attach; whether any frame ended up attached decides if metadata
 * is shown. Each frame loads its layouts once at construction, snapshots every section, and later
 * re-adds only the sections it needs onto the shared panel. The PrettyType helpers turn types into
 * signature text, which VariableToolTipFrame splits into coloured tokens, and Window_LayoutUpdate
 * moves the popup so it stays on screen.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Core.CoreOS.Input;

using SolbeTec;
using SolbeTec.Core.AssetLoader;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.GUIObjects;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Slider;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.TextEditor;
using SolbeTec.Plugins;
using SolbeTec.ContextManager;

using DalroMex.Feather;
using DalroMex.Feather.GUI.Gutter;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using DalroMex.Feather.GML;
using HSV = SolbeTec.GUI.Gadgets.HSV;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.GML.Parser.Expressions;
using System.Xml;
using SolbeTec.Plugins.MiscPlugins.Feather.Utility;
using DalroMex.Feather.GML.Parser.Visitors;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Rewriting;
using DalroMex.Feather.Utility;
using YYCodeEditor;
using YYCodeEditor.Preferences;
using SolbeTec.Resources;
using SolbeTec.TextEditor.Preferences;
using DalroMex.Feather.GML.RuleInfo;
#endregion


namespace SolbeTec.Plugins.MiscPlugins.Feather.GUI.Gutter
{
    /// <summary>
    /// Simple gutter plugin for generating tooltips on hover
    /// </summary>
    public sealed class IntellisenseToolTip : IGutterPlugin
    {
        /// <summary>
        /// Milliseconds the mouse must stay still over the editor while the popup is hidden before
        /// content is resolved and the popup is shown; OnPanelMouseOver compares the time since
        /// m_hoverStartTime against it.
        /// </summary>
        private const int TICK_HOVER_MS = 50;
        
        /// <summary>
        /// The single popup used for every hooked document view. It is created once in Setup, and
        /// the mouse handlers treat a null value as "not set up yet", which is also what happens
        /// when the layout fails to load.
        /// </summary>
        private PopupWindow                                 window;
        /// <summary>
        /// Root of the popup layout. It holds m_messagePanel and panel as children, and
        /// UpdateWindowContent sets their order from whether the window sits above or below the
        /// hovered line.
        /// </summary>
        private StackPanel                                  m_rootPanel;
        private float                                       m_panelMargin;
        /// <summary>
        /// Stack of lint message rows. It is rebuilt only when the message hash changes and is
        /// taken out of the root panel when there are no messages.
        /// </summary>
        private StackPanel                                  m_messagePanel;
        /// <summary>
        /// Shared metadata panel. Every tooltip frame loads its layouts into this one panel and
        /// attaches its snapshotted gadgets back onto it, so the content of only one frame can be
        /// on it at a time.
        /// </summary>
        private StackPanel                                  panel;
        /// <summary>
        /// Document views whose editor events are already hooked, keyed by view id. The key check
        /// in Setup stops handlers from being added twice, and the editor's destroy handler removes
        /// the entry.
        /// </summary>
        private Dictionary<int, DocumentView>               documents = new Dictionary<int, DocumentView>();
        /// <summary>
        /// Name last resolved by UpdateMetadataContent. Metadata is resolved again only when this
        /// name or lineUnderCursor changes, so staying on the same name reuses the frame that is
        /// already attached.
        /// </summary>
        private string                                      nameUnderCursor;
        private int                                         lineUnderCursor;
        /// <summary>
        /// True when the last UpdateMetadataContent left a frame attached to the shared panel.
        /// Together with the lint messages, it decides whether the popup opens or stays open.
        /// </summary>
        private bool                                        hasMetadata;
        /// <summary>
        /// Set by DisplayWindow and cleared by DismissWindow. It selects between the hover-timer
        /// branch and the live-refresh branch in OnPanelMouseOver.
        /// </summary>
        private bool                                        windowIsActive;
        /// <summary>
        /// Set when Window_LayoutUpdate has moved the popup above the hovered line because it would
        /// run past the bottom of the screen. Every DisplayWindow resets it to false.
        /// </summary>
        private bool                                        windowIsAbove;
        /// <summary>
        /// Time the mouse was first seen standing still. It is null while the mouse moves and after
        /// a dismiss, so the hover delay restarts from the next still event.
        /// </summary>
        private DateTime?                                   m_hoverStartTime;
        /// <summary>
        /// Position from the previous mouse-over event, compared with the current one to tell a
        /// still mouse from a moving one.
        /// </summary>
        private point                                       m_lastMousePos = new point();
        /// <summary>
        /// Set when the mouse moves and cleared on a click or a dismissing key press, so a
        /// dismissed popup does not come back until the mouse has moved again.
        /// </summary>
        private bool                                        m_mouseMoved;
        /// <summary>
        /// Name shown by the open popup when it has metadata. If the name under the cursor stops
        /// matching it while the window is active, the popup is dismissed instead of being redrawn
        /// in place.
        /// </summary>
        private string                                      m_metaDisplayName;
        
        /// <summary>
        /// Records which frame's gadgets are currently on the shared panel; every frame below holds
        /// this same instance.
        /// </summary>
        private IntellisenseToolTipFrameSharedData          toolTipSharedData;
        /// <summary>
        /// One instance of each frame kind, all built once in Setup over the same panel.
        /// ResolveMetadata chooses which one to fill for the hovered name.
        /// </summary>
        private FunctionToolTipFrame                        functionToolTip;
        private VariableToolTipFrame                        variableToolTip;
        private ResourceToolTipFrame                        resourceToolTip;
        private SoundToolTipFrame                           soundToolTip;
        private ShaderToolTipFrame                          shaderToolTip;
        private FontToolTipFrame                            fontToolTip;
        private ObjectToolTipFrame                          objectToolTip;
        private SpriteToolTipFrame                          spriteToolTip;
        
        /// <summary>
        /// Icon image path for each lint severity. UpdateWindowContent gives no image path to a
        /// message whose type has no entry here.
        /// </summary>
        private readonly Dictionary<LintType, string>       lintIcons = new Dictionary<LintType, string>
        {
            { LintType.Error, YoYoPath.Combine("${current_skin}", "Images", "Feather", "LintError.png") },
            { LintType.Warning, YoYoPath.Combine("${current_skin}", "Images", "Feather", "LintWarn.png") },
            { LintType.Suggestion, YoYoPath.Combine("${current_skin}", "Images", "Feather", "LintSuggestion.png") },
        };
        
        /* Metadata */
        private static readonly ICodeEditorColours          codeEditorColors;
        /// <summary>
        /// Combined hash of the lint message list that was last drawn. When the new list hashes the
        /// same, the message rows are not rebuilt.
        /// </summary>
        private int                                         m_msgHash;
        /// <summary>
        /// Top and bottom anchor Y values passed to DisplayWindow. The popup opens at the bottom
        /// anchor, and Window_LayoutUpdate uses the top anchor to place it above the line when it
        /// doesn't fit below.
        /// </summary>
        private float                                       m_displayPosTop;
        private float                                       m_displayPosBottom;
        /// <summary>
        /// Contexts currently being printed by the PrettyType helpers, with a null entry for each
        /// open function parameter list. Its depth sets the indentation, and it makes a struct that
        /// refers to itself print as "...". It is static, so every instance shares it.
        /// </summary>
        private static readonly Stack<ResourceContext>      prettyPrintStack    = new Stack<ResourceContext>();
        /// <summary>
        /// Names of the functions whose signatures are being printed. A name that is already on the
        /// stack prints as "...", which ends recursion through parameter or return types.
        /// </summary>
        private static readonly Stack<string>               prettyPrintFunctionStack = new Stack<string>();

        
        /* GUI Plugin overrides */
        
        public int Priority => -100;
        
        public eGutterPluginType PluginType => eGutterPluginType.FeatherTooltip;
        
        
        /// <summary>
        /// Horizontal offset added to the mouse X when placing the popup. The first Setup sets it
        /// to 0 DPI pixels, and a null value counts as 0.
        /// </summary>
        public GUIAlignmentInput    WindowOffsetX { get; set; }
        
        /// <summary>
        /// Offset added to the top anchor. The first Setup sets it to 0 DPI pixels.
        /// </summary>
        public GUIAlignmentInput    WindowOffsetTopY { get; set; }
        
        /// <summary>
        /// Offset added to the bottom anchor. The first Setup sets it to 3 DPI pixels.
        /// </summary>
        public GUIAlignmentInput    WindowOffsetBottomY { get; set; }
        
        
        
        /// <summary>
        /// One parameter as shown in a signature. Optional wraps it in brackets, a non-blank
        /// Default is printed after " = ", and Description fills the parameter grid. Parameters
        /// with a blank description are left out of that grid.
        /// </summary>
        private sealed class FunctionParameter
        {
            public string Name { get; }
            public GmlCompositeType Type { get; }
            public bool Optional { get; }
            public string Default { get; }
            public string Description { get; }
            
            public FunctionParameter(
                string name, GmlCompositeType type,
                bool optional, string defaultValue, string description)
            {
                this.Name = name;
                this.Type = type;
                this.Optional = optional;
                this.Default = defaultValue;
                this.Description = description;
            }
        }
        
        
        
        #region Tooltip Classes
        /// <summary>
        /// Struct for the frame between all tooltipframe instances to cache
        /// </summary>
        private sealed class IntellisenseToolTipFrameSharedData
        {
            /// <summary>
            /// The frame whose gadgets are on the shared panel, or null after DetachCurrent.
            /// UpdateMetadataContent reads IsEmpty after resolving, and the result becomes
            /// hasMetadata.
            /// </summary>
            public IntellisenseToolTipFrame CurrentFrame { get; set; }
            
            public bool IsEmpty()
            {
                return CurrentFrame == null;
            }
            
            public void DetachCurrent()
            {
                // The current frame's gadgets are removed first, so the panel is empty before
                // another frame, or a fresh resolve, claims it.
                CurrentFrame?.DetachAll();
                CurrentFrame = null;
            }
        }
        
        /// <summary>
        /// Abstract class that all other tooltipframe layouts must inherit from
        /// </summary>
        private abstract class IntellisenseToolTipFrame
        {
            protected IntellisenseToolTipFrameSharedData    sharedData;
            // Using as root during editing
            protected StackPanel                            panel;
            /// <summary>
            /// Colour swatch section, created lazily. ColourAttachment builds it at most once per
            /// frame.
            /// </summary>
            private ColourAttachmentData                    colourAttachment;

            
            /// <summary>
            /// Creates and snapshots the layouts of the frame
            /// </summary>
            protected abstract void AddLayout();
            
            /// <summary>
            /// Empty constructor since this is an abstract class and should force children to call it
            /// </summary>
            private IntellisenseToolTipFrame()
            {
            }
            
            /// <summary>
            /// Parameterised constructor for the frame - attaches to the popup window
            /// </summary>
            /// <param name="stackPanel">Pointer to the stackPanel where the tooltipframe belongs</param>
            /// <param name="shared">Pointer to the shared data between frames</param>
            protected IntellisenseToolTipFrame(
                StackPanel stackPanel, IntellisenseToolTipFrameSharedData shared
            )
            {
                this.panel = stackPanel;
                this.colourAttachment = null;
                
                this.sharedData = shared;
                // Detaching whatever frame is on the panel means AddLayout starts from an empty
                // panel, so each snapshot holds only the layout just loaded. AddLayout runs from
                // this base constructor, before any derived constructor body, so overrides can
                // rely only on fields they set themselves.
                sharedData.DetachCurrent();
                sharedData.CurrentFrame = this;
                
                this.AddLayout();
            }
            
            /// <summary>
            /// Base loadlayout for all inheritors
            /// </summary>
            /// <param name="name">Name of the layout to load</param>
            protected void LoadLayout(string name)
            {
                // Loads a named layout and adds it to the shared panel after any gadgets already
                // there. Callers look up its gadgets with FindGadget, then snapshot it before
                // loading the next layout.
                XmlElement layout = LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID(name));
                panel.AddLayout(layout, null);
                panel.LayoutCreated();
            }
            
            /// <summary>
            /// A method that all tooltipmetadata classes need, which removes all it's
            /// gadgets from view
            /// </summary>
            public void DetachAll()
            {
                // Both loops walk copies, because RemoveGadget changes the collections being
                // iterated; the Gadgets and ChildGadgets lists are both emptied.
                foreach (GUIBase childGadget in panel.Gadgets.ToList())
                {
                    panel.RemoveGadget(childGadget);
                }
                
                foreach (GUIBase childGadget in panel.ChildGadgets.ToList())
                {
                    panel.RemoveGadget(childGadget);
                }
            }
            
            /// <summary>
            /// Takes the snapshot of the current metadata frame
            /// </summary>
            /// <returns>A pointer to the frame</returns>
            public AttachmentData SnapshotAttachments()
            {
                // Copies the gadget lists that are on the panel now, then empties the panel;
                // Attach can later put the copy back. For example, right after LoadLayout of the
                // deprecated layout only its gadgets are on the panel, so the snapshot holds just
                // that notice.
                AttachmentData attachments = new AttachmentData(this);
                DetachAll();
                return attachments;
            }
            
            public ColourAttachmentData ColourAttachment()
            {
                // A cached section is returned when it exists. As a result, FunctionToolTipFrame
                // calling this after VariableToolTipFrame.AddLayout gets the same object, and the
                // colour layout is loaded only once.
                if (colourAttachment != null) { return colourAttachment; }
                // ColourAttachmentData.Init loads the colour layout from inside the base
                // AttachmentData constructor, before the gadget lists are copied, which is why the
                // snapshot contains it. DetachAll then empties the panel again.
                colourAttachment = new ColourAttachmentData(this);
                DetachAll();
                return colourAttachment;
            }
            
            protected bool IsDisabledByFeatureFlag(IGMLHideableItem hideableItem)
            {
                // True when the item's feature flag is off. The Attach overloads return early in
                // that case, leaving no frame attached and therefore no metadata.
                return !IDE.IsFeatureEnabled(hideableItem.FeatureFlag, true);
            }
            
            
            /// <summary>
            /// Contains the attachments between tooltip classes
            /// </summary>
            public class AttachmentData
            {
                /// <summary>
                /// Gadget lists copied from the panel at construction. Attach adds them back in the
                /// same order and to the same lists they came from.
                /// </summary>
                private List<GUIBase>       gadgets;
                private List<GUIBase>       childGadgets;
                private IntellisenseToolTipFrame    frame;
                private StackPanel                  panel;
                

                private AttachmentData()
                {
                }

                /// <summary>
                /// Constructor for the attachments data - pointer to the main stackpanel is passed
                /// </summary>
                /// <param name="toolTipFrame">The toolTip frame for the metadata</param>
                public AttachmentData(IntellisenseToolTipFrame toolTipFrame)
                {
                    // Init runs before the lists are copied, so a subclass can load extra gadgets
                    // into the panel and have them captured in this snapshot.
                    Init(toolTipFrame);
                    
                    this.frame = toolTipFrame;
                    this.panel = toolTipFrame.panel;

                    this.gadgets = new List<GUIBase>(panel.Gadgets);
                    this.childGadgets = new List<GUIBase>(panel.ChildGadgets);
                }
                
                
                protected virtual void Init(IntellisenseToolTipFrame toolTipFrame)
                {
                }

                /// <summary>
                /// Events that Attach the metadata to the tooltip main frame
                /// </summary>
                public void Attach()
                {
                    // When another frame, or none, holds the panel, that frame is cleared and this
                    // frame claims the panel, and the panel's width and height are reset to 1 DPI
                    // pixel. Calls for a frame that is already current skip this and add on top,
                    // which is how the sections of one tooltip build up in call order.
                    if (frame.sharedData.CurrentFrame != frame)
                    {
                        frame.sharedData.DetachCurrent();
                        frame.sharedData.CurrentFrame = frame;
                        ForgetGadgetScaling(panel);
                    }
                    
                    foreach (GUIBase childGadget in gadgets)
                    {
                        panel.AddGadget(childGadget);
                    }
                    
                    foreach (GUIBase childGadget in childGadgets)
                    {
                        panel.AddChildGadget(childGadget);
                    }
                }
            }
            
            
            
            public class ColourAttachmentData : AttachmentData
            {
                /// <summary>
                /// Labels and preview found by name in the colour layout during Init and filled by
                /// AttachColour.
                /// </summary>
                private Image   colourPreview;
                private Label   colourHex;
                private Label   colourRed;
                private Label   colourGreen;
                private Label   colourBlue;
                private Label   colourHue;
                private Label   colourSaturation;
                private Label   colourValue;

                
                public ColourAttachmentData(IntellisenseToolTipFrame toolTipFrame) : base(toolTipFrame)
                {
                }


                protected override void Init(IntellisenseToolTipFrame toolTipFrame)
                {
                    // The colour layout must contain gadgets with exactly these names, because the
                    // fields below keep the FindGadget results for later AttachColour calls.
                    toolTipFrame.LoadLayout("Feather_Tooltip_ColourMeta");
                    
                    StackPanel colourMetaPanel  = toolTipFrame.panel;
                    colourPreview = colourMetaPanel.FindGadget<Image>("colour_preview");
                    colourHex = colourMetaPanel.FindGadget<Label>("colour_hex");
                    colourRed = colourMetaPanel.FindGadget<Label>("colour_red");
                    colourGreen = colourMetaPanel.FindGadget<Label>("colour_green");
                    colourBlue = colourMetaPanel.FindGadget<Label>("colour_blue");
                    colourHue = colourMetaPanel.FindGadget<Label>("colour_hue");
                    colourSaturation = colourMetaPanel.FindGadget<Label>("colour_saturation");
                    colourValue = colourMetaPanel.FindGadget<Label>("colour_value");
                }
                
                
                public void AttachColour(Colour rgb)
                {
                    // The integer channels feed the hex and RGB labels, while the float channels
                    // feed the HSV conversion.
                    int r = rgb.red, g = rgb.green, b = rgb.blue;
                    
                    HSV hsv = ColourHelper.RgbToHsv(rgb.redf, rgb.greenf, rgb.bluef);

                    colourPreview.BackgroundColor = rgb;
                    // Example: Colour(255, 128, 10) gives "#ff800a", because ByteToHex pads the 10
                    // ("a") to "0a".
                    colourHex.Caption = $"#{ByteToHex(r)}{ByteToHex(g)}{ByteToHex(b)}";
                    colourRed.Caption = $"{r}";
                    colourGreen.Caption = $"{g}";
                    colourBlue.Caption = $"{b}";
                    // FormatFloat keeps at most one decimal place, so 33.33 shows as "33.3" and
                    // 50.0 shows as "50".
                    colourHue.Caption = $"{FormatFloat(hsv.hue)}°";
                    colourSaturation.Caption = $"{FormatFloat(hsv.saturation)}%";
                    colourValue.Caption = $"{FormatFloat(hsv.value)}%";
                    
                    Attach();
                }

                public void AttachColourCss(string code)
                {
                    if (code is null) { throw new ArgumentNullException(nameof(code)); }
                    // Strings shorter than six characters and the three listed preprocessor words
                    // return without attaching anything, so hovering them leaves no metadata.
                    if (code.Length < 6 || code == "#endregion" || code == "#region" || code == "#macro")
                    {
                        return;
                    }
                    
                    try
                    {
                        // Exactly six characters are read as bare hex, and anything longer skips
                        // one leading character. Example: "#ff8000" gives offset 1 and then r=255,
                        // g=128, b=0; characters after the sixth hex digit are not read.
                        int offset = code.Length == 6 ? 0 : 1;
                      
                        // Convert.ToInt32 with base 16 throws a FormatException on non-hex text
                        // such as "#abcxyz". The catch below swallows it, so no colour is
                        // attached.
                        int r = Convert.ToInt32(code.Substring(offset, 2), 16);
                        offset += 2;

                        int g = Convert.ToInt32(code.Substring(offset, 2), 16);
                        offset += 2;

                        int b = Convert.ToInt32(code.Substring(offset, 2), 16);

                        this.AttachColour(new Colour(r, g, b));
                    }
                    catch
                    {
                        // Invalid hex code
                    }
                }
                
                public void AttachColourRgb(float r, float g, float b)
                {
                    this.AttachColour(new Colour(r, g, b));
                }
                
                public void AttachColourRgb(int r, int g, int b)
                {
                    this.AttachColour(new Colour(r, g, b));
                }
                
                public void AttachColourHsv(float h, float s, float v)
                {
                    // HSV is converted to RGB first and then shown through the integer overload,
                    // so the labels display whole channel values.
                    Colour rgb = ColourHelper.HsvToRgb(h, s, v);
                    AttachColourRgb(rgb.red, rgb.green, rgb.blue);
                }


                private static string ByteToHex(int n)
                {
                    // "{0:x}" gives lowercase hex without padding, so a single digit is padded to
                    // keep every channel two characters wide.
                    string hex = string.Format("{0:x}", n);
                    if (hex.Length == 1) { return "0" + hex;}
                    return hex;
                }
                
                private static string FormatFloat(float n)
                {
                    return string.Format("{0:0.#}", n);
                }
            }
        }
        
        #endregion
        
        
        
        /// <summary>
        /// Frame for variables, constants, macros and enum values: a coloured signature plus
        /// optional deprecated, context, description and colour sections. The function and resource
        /// frames inherit its layout and its string Attach, and build on top of them.
        /// </summary>
        private class VariableToolTipFrame : IntellisenseToolTipFrame
        {
            /// <summary>
            /// Named colour constants mapped to the colour shown in the swatch;
            /// Attach(GMLSpecConstant) looks up the constant's name here. The alias keys copy
            /// entries that were set earlier, so they must come after their source keys.
            /// </summary>
            private static readonly Dictionary<string, Colour> colourMap;
            
            /// <summary>
            /// Inner stack panel of the signature layout; its rows are regenerated on every string
            /// Attach.
            /// </summary>
            private StackPanel  signature;
            private Label       description;
            private Label       contextLabel;
            
            /// <summary>
            /// One snapshot per layout section. Attach adds back only the sections that have
            /// content for the current name.
            /// </summary>
            private AttachmentData          signatureMeta;
            private AttachmentData          deprecatedMeta;
            private AttachmentData          contextMeta;
            private AttachmentData          descriptionMeta;
            private ColourAttachmentData    colourMeta;

            
            static VariableToolTipFrame()
            {
                colourMap = new Dictionary<string, Colour>();
                colourMap["c_yellow"] = Colour.Yellow;
                colourMap["c_white"] = Colour.White;
                colourMap["c_teal"] = Colour.DarkCyan;
                colourMap["c_silver"] = Colour.LightGray;
                colourMap["c_red"] = Colour.Red;
                colourMap["c_purple"] = Colour.DarkPurple;
                colourMap["c_orange"] = new Colour(255, 160, 64);
                colourMap["c_olive"] = Colour.DarkYellow;
                colourMap["c_navy"] = Colour.DarkBlue;
                colourMap["c_maroon"] = Colour.DarkRed;
                colourMap["c_ltgrey"] = colourMap["c_silver"];
                colourMap["c_ltgray"] = colourMap["c_ltgrey"];
                colourMap["c_lime"] = Colour.Green;
                colourMap["c_green"] = Colour.DarkGreen;
                colourMap["c_grey"] = Colour.Gray;
                colourMap["c_gray"] = colourMap["c_grey"];
                colourMap["c_fuchsia"] = Colour.Purple;
                colourMap["c_dkgrey"] = Colour.DarkGray;
                colourMap["c_dkgray"] = colourMap["c_dkgrey"];
                colourMap["c_blue"] = Colour.Blue;
                colourMap["c_black"] = Colour.Black;
                colourMap["c_aqua"] = Colour.Cyan;
            }
    
    
            public VariableToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }
            
            
            protected override void AddLayout()
            {
                // Each section is loaded, its gadgets are found, and it is snapshotted before the
                // next load. A FindGadget moved after its snapshot would miss the gadget, because
                // the snapshot empties the panel.
                LoadLayout("Feather_Tooltip_GenericMeta_Signature");
                this.signature = panel.FindGadget<StackPanel>("panel");
                this.signatureMeta = SnapshotAttachments();

                LoadLayout("Feather_Tooltip_GenericMeta_Deprecated");
                this.deprecatedMeta = SnapshotAttachments();
                
                LoadLayout("Feather_Tooltip_GenericMeta_Context");
                this.contextLabel = panel.FindGadget<Label>("generic_context");
                this.contextMeta = SnapshotAttachments();
                
                LoadLayout("Feather_Tooltip_GenericMeta_Description");
                this.description = panel.FindGadget<Label>("generic_description");
                this.descriptionMeta = SnapshotAttachments();
                
                // The colour section is built last, so its snapshot holds the colour layout alone.
                this.colourMeta = ColourAttachment();
            }
            
            
            public void Attach(string sig,
                string name = null,
                string desc = null,
                bool deprecated = false,
                string context = null
            )
            {
                // A non-blank name is prefixed as "name: sig", so a variable x with the signature
                // "Real" is shown as "x: Real".
                if (!string.IsNullOrWhiteSpace(name))
                {
                    sig = name + ": " + sig;
                }
                
                // Clears the rows left by the previous tooltip before the new label rows are
                // added.
                this.signature.RemoveStackedGadgets(true);
                
                foreach (GUIBase line in GenerateLabelsForSignature(sig))
                {
                    this.signature.AddChildGadget(line);
                }
                
                // The signature section is attached on every call, so after any call this frame is
                // current and hasMetadata becomes true. The deprecated, context and description
                // sections follow in that order only when they have content.
                signatureMeta.Attach();
                
                if (deprecated)
                {
                    deprecatedMeta.Attach();
                }
                
                if (!string.IsNullOrEmpty(context))
                {
                    contextLabel.Caption = context;
                    contextMeta.Attach();
                }
                
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    // Windows line endings are converted to "\n" so each line break shows once.
                    description.Caption = desc.Replace("\r\n", "\n");
                    descriptionMeta.Attach();
                }
            }
            
            private static IReadOnlyList<GUIBase> GenerateLabelsForSignature(string signature)
            {
                List<GUIBase> lines = new List<GUIBase>();
                
                StackPanel line = null;
                // Colour to give the next identifier that gets a colour, set by a preceding "var",
                // "global", "globalvar", "static", "function" or type name. A "." or whitespace in
                // between keeps it; any other uncoloured token drops it.
                Colour varNameColour = null;
                // Set by "Enum". Coloured identifiers after it take the enum entry colour until an
                // uncoloured token other than ",", "{" or whitespace ends the list.
                bool lookingForEnumVar = false;
                // Start index of the token being read; each token runs from here to i inclusive.
                int tokenStart = 0;
                
                for (int i = 0; i < signature.Length; i++)
                {
                    // A row panel is started only when a character needs it, so a line break at
                    // the very end of the text leaves no empty trailing row.
                    if (line == null)
                    {
                        line = new StackPanel();
                        line.StyleName = "feather_tooltip_signature_panel_horz";
                    }

                    // A lone "\n", a lone "\r" and "\r\n" all end the current line. tokenStart moves
                    // past the break so the next token starts on the new line.
                    if (signature[i] == '\n' ||
                        (signature[i] == '\r' && i + 1 < signature.Length && signature[i+1] == '\n') ||
                        (signature[i] == '\r' && (i + 1 >= signature.Length || signature[i+1] != '\n')))
                    {
                        // The "\n" of a "\r\n" is skipped, so the pair ends one line only.
                        if (signature[i] == '\r' && i + 1 < signature.Length && signature[i+1] == '\n')
                            i++;
                        lines.Add(line);
                        line = null;
                        tokenStart = i + 1;
                        continue;
                    }
                    
                    // Only the characters after the first one are consumed here, so digits on
                    // their own stay single-character tokens; for example, "12" gives "1" and "2".
                    if (Char.IsLetter(signature[i]) ||
                        signature[i] == '#' ||
                        signature[i] == '_')
                    {
                        while (
                            i + 1 < signature.Length && 
                            (Char.IsLetterOrDigit(signature[i+1]) || signature[i+1] == '_')
                        )
                        {
                            i++;
                        }
                    }
                    
                    // This is the easiest way to do this
                    bool comment = signature[i] == '/' &&
                        i + 1 < signature.Length && signature[i+1] == '*';
                    if (comment)
                    {
                        while (i + 2 < signature.Length && (
                            signature[i+1] != '*'  || signature[i+2] != '/'))
                        {
                            ++i;
                        }
                        
                        i += 2;
                        if (i >= signature.Length) { i = signature.Length - 1; }
                    }
                    
                    string ident = signature.Substring(tokenStart, i - tokenStart + 1);
                    tokenStart = i + 1;

                    // A comment gets the comment colour, but the lookups below can still replace
                    // it.
                    Colour identColour = null;
                    if (comment) {
                        identColour = codeEditorColors.Comments.colour;
                    }
                    
                    // Keywords are checked first, then constants, functions and built-in variables
                    // from the language spec, then type names, and then any other identifier is
                    // coloured as an object variable. Punctuation and whitespace come out with no
                    // colour here.
                    if (IsKeyword(ident))
                    {
                        identColour = codeEditorColors.Keywords.colour;
                    }
                    else
                    {
                        if (LanguageSpec.Spec.TryGetConstant(ident, out _))
                        {
                            identColour = codeEditorColors.Constants.colour;
                        }
                        else if (LanguageSpec.Spec.TryGetFunction(ident, out _))
                        {
                            identColour = codeEditorColors.ScriptNames.colour;
                        }
                        else if (LanguageSpec.Spec.TryGetVariable(ident, out _))
                        {
                            identColour = codeEditorColors.BuiltinVariables.colour;
                        }
                        else if (IsTypeName(ident))
                        {
                            identColour = codeEditorColors.Functions.colour;
                        }
                        else if (ident.Length > 0 &&
                                 (Char.IsLetter(ident[0]) || ident[0] == '_'))
                        {
                            identColour = codeEditorColors.ObjectVariables.colour;
                        }
                    }
     
                    // Uncoloured tokens get the brace or normal text colour. Along the way, a
                    // non-whitespace token other than "." cancels a pending varNameColour, and one
                    // other than "," or "{" ends an enum entry list.
                    if (identColour == null)
                    {
                        identColour = (ident == "{" || ident == "}")
                            ? codeEditorColors.Braces.colour
                            : codeEditorColors.NormalText.colour;
                        
                        if (varNameColour != null && ident != "." && !string.IsNullOrWhiteSpace(ident))
                        {
                            varNameColour = null;
                        }

                        if (lookingForEnumVar && ident != "," && ident != "{" && !string.IsNullOrWhiteSpace(ident))
                        {
                            lookingForEnumVar = false;
                        }
                    }
                    else if (varNameColour != null)
                    {
                        // Example: in "var count", "var" gets the keyword colour and " " normal
                        // text. Then "count", already coloured as an object variable by the
                        // lookups, has that colour replaced with the local variable colour.
                        identColour = varNameColour;
                        varNameColour = null;
                    }
                    else if (lookingForEnumVar)
                    {
                        // Identifiers that follow "Enum" take the enum entry colour until the list
                        // ends.
                        identColour = codeEditorColors.EnumEntries.colour;
                    }
                    
                    // These markers are checked after the token's own colour has been chosen, so
                    // they only affect following tokens. Example: "global.score" keeps the global
                    // colour across "." and gives it to "score".
                    if (ident == "global" || ident == "globalvar")
                    {
                        varNameColour = codeEditorColors.GlobalVariables.colour;
                    }
                    
                    if (ident == "var")
                    {
                        varNameColour = codeEditorColors.LocalVariables.colour;
                    }
                    
                    if (ident == "static")
                    {
                        varNameColour = codeEditorColors.StaticVariables.colour;
                    }
                    
                    if (ident == "function")
                    {
                        varNameColour = codeEditorColors.Functions.colour;
                    }

                    // "Enum" also passes IsTypeName, so it sets varNameColour as well. The "{"
                    // that follows it in PrettyTypeEnum output clears that, which leaves the enum
                    // flag to colour the members.
                    if (ident == "Enum")
                    {
                        lookingForEnumVar = true;
                    }

                    // A type name passes its colour across "." to the next identifier. For
                    // example, "Asset" in "Asset.<resourceType>" makes the resource type name take
                    // the type colour.
                    if (IsTypeName(ident))
                    {
                        varNameColour = codeEditorColors.Functions.colour;
                    }
                    
                    // Each token becomes its own label on the current row, so spacing comes from
                    // the whitespace tokens themselves.
                    line.AddChildGadget(new Label(ident)
                    {
                        ContentColour = identColour,
                        FontBold = false,
                        StyleName = "feather_tooltip_label_sig_inner"
                    });
                }
                
                // The last row gets an extra empty label and is kept even when that label is all
                // it holds. An empty string produces no rows at all.
                if (line != null)
                {
                    line.AddChildGadget(new Label("")
                    {
                        StyleName = "feather_tooltip_label_sig_inner"
                    });
                    lines.Add(line);
                }
                
                return lines;
            }

            /// <summary>
            /// Only the part before the first '&lt;' or '.' is tested, so "Array&lt;Real&gt;" is
            /// checked as "Array" and "Asset.X" as "Asset". The test passes on a case-insensitive
            /// eGmlType name or on the literal "Enum" or "Any*".
            /// </summary>
            private static bool IsTypeName(string typeName)
            {
                if (typeName is null) { throw new ArgumentNullException(nameof(typeName)); }
                int firstAngleBracket = typeName.IndexOf('<');
                int firstDot = typeName.IndexOf('.');
                if (firstAngleBracket < 0) { firstAngleBracket = typeName.Length; }
                if (firstDot < 0) { firstDot = typeName.Length; }

                int last = Math.Min(firstAngleBracket, firstDot);
                string name = typeName.Substring(0, last);

                return Enum.TryParse(name, true, out eGmlType _) ||
                       name == "Enum" ||
                       name == "Any*";
            }
            
            private static bool IsKeyword(string ident)
            {
                if (ident is null) { throw new ArgumentNullException(nameof(ident)); }
                
                // Any token that starts with '#', such as "#macro" from the macro tooltip, counts
                // as a keyword.
                if (ident.StartsWith('#')) { return true; }
                return ident == "var" ||
                    ident == "globalvar" ||
                    ident == "function" ||
                    ident == "constructor" ||
                    ident == "static";
            }

            public void Attach(GMLSpecConstant gmlConst)
            {
                if (this.IsDisabledByFeatureFlag(gmlConst)) { return; }
                // These three names return before anything is attached, so hovering them shows no
                // metadata frame.
                if (gmlConst.Name == "true" || gmlConst.Name == "false" || gmlConst.Name == "undefined") { return; }

                GmlType constType = gmlConst.ToRuntimeType();
                Attach(PrettyTypeName(constType), gmlConst.Name, gmlConst.Description, gmlConst.Deprecated);

                // Constants found in colourMap also get a colour swatch, attached after the
                // signature sections.
                if (colourMap.TryGetValue(gmlConst.Name, out Colour rgb)) {
                    this.colourMeta.AttachColour(rgb);
                }
            }
            
            public void Attach(GMLSpecVariable gmlVar)
            {
                if (this.IsDisabledByFeatureFlag(gmlVar)) { return; }
                Attach(PrettyTypeName(gmlVar.Type), gmlVar.Name, gmlVar.Description, gmlVar.Deprecated);
            }
            
            public void Attach(GmlVariable gmlVar, string prefix)
            {
                // Description and deprecation come from the JSDoc on the variable type's context
                // when that chain exists; otherwise only the signature is shown.
                JsDoc doc = gmlVar.Type.Context?.Meta?.Documentation;
                string desc = null;
                bool deprecated = false;
                if (doc != null)
                {
                    desc = doc.Description;
                    deprecated = doc.Deprecated;
                }
                // prefix is the hover name from ResolveVariableFromPath, and it is placed directly
                // in front of the identifier.
                Attach(PrettyTypeName(gmlVar.Type), prefix + gmlVar.Identifier, desc, deprecated);
            }
            
            public void AttachEnumValue(GmlVariable gmlVar)
            {
                // Enum members are shown as "EnumName.Member: Real" with no description or other
                // sections.
                Attach(gmlVar.Context.Name + "." + gmlVar.Identifier + ": Real");
            }
        }

        /// <summary>
        /// Adds a parameter grid and, for colour-making calls, a colour swatch to the variable
        /// frame's sections. Each Attach overload builds a FunctionParameter list from a built-in
        /// spec, an extension function or a user function context, prints it with
        /// PrettyTypeFunction, and passes the text to the inherited Attach. The sections then stack
        /// as signature, description, parameters and colour.
        /// </summary>
        private class FunctionToolTipFrame : VariableToolTipFrame
        {
            /// <summary>
            /// Function names whose literal arguments are read to show a colour swatch; the switch
            /// in Attach handles the rgb and hsv names.
            /// </summary>
            static HashSet<string> interestingIdentifiers = new HashSet<string>();
            
            private Grid grid;
            private AttachmentData paramMeta;
            /// <summary>
            /// This is the same object as the inherited colour section, because ColourAttachment
            /// caches one per frame.
            /// </summary>
            private ColourAttachmentData colourMeta;


            static FunctionToolTipFrame()
            {
                interestingIdentifiers.Add("make_colour_rgb");
                interestingIdentifiers.Add("make_color_rgb");
                interestingIdentifiers.Add("make_color_hsv");
                interestingIdentifiers.Add("make_colour_hsv");
                interestingIdentifiers.Add("merge_colour");
                interestingIdentifiers.Add("merge_color");
            }

            
            public FunctionToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }


            protected override void AddLayout()
            {
                // The base loads the signature, deprecated, context, description and colour
                // sections first; the parameter grid comes after them.
                base.AddLayout();
    
                LoadLayout("Feather_Tooltip_FunctionMeta_Parameters");
                this.grid = panel.FindGadget<Grid>("function_params");
                this.paramMeta = this.SnapshotAttachments();
                
                this.colourMeta = this.ColourAttachment();
            }
            
            
            private Label GetCellLabel(GUIBase cell, string stylename)
            {
                // Reuses the first gadget already in a grid cell, and creates a label with the
                // given style only for an empty cell, so cells keep their labels from one tooltip
                // to the next.
                GUIBase label = cell.Gadgets.FirstOrDefault();
                if (label == null)
                {
                    label = new Label();
                    label.StyleName = stylename;
                    cell.AddGadget(label);
                }
                return label as Label;
            }
            
            private void AttachParameters(IReadOnlyList<FunctionParameter> parameters)
            {
                // With compact tooltips turned on, the parameter grid is never attached.
                if (FeatherModule.Instance.Settings.CompactTooltips)
                {
                    return;
                }
                
                List<FunctionParameter> validFunctionParameters = parameters.Where(
                    param => !string.IsNullOrWhiteSpace(param.Description)
                ).ToList();
                
                int requiredRows = validFunctionParameters.Count;
                // When no parameter has a description, the grid section is left off entirely.
                if (requiredRows == 0)
                {
                    return;
                }
                
                // Rows are added or removed until the grid has exactly one row per described
                // parameter. Example: a grid with 1 row and 3 parameters gets rows 1 and 2
                // inserted; a grid with 5 rows and 2 parameters has rows 4, 3 and 2 removed from
                // the bottom.
                for (int i = grid.NumRows; i < requiredRows; ++i)
                {
                    this.grid.InsertRow(i, GridLayout.Parse("auto"));
                }

                for (int i = grid.NumRows; i > requiredRows && i > 0; --i)
                {
                    this.grid.RemoveRow(i - 1);
                }
                
                int y = 0; 
                foreach (FunctionParameter param in validFunctionParameters)
                {
                    // Column 0 holds the parameter name and column 1 its description, both in row
                    // y.
                    Label nameLabel = GetCellLabel(this.grid[0, y], "feather_tooltip_metadata_key_mono");
                    Label descriptionLabel = GetCellLabel(this.grid[1, y], "feather_tooltip_metadata_value_regular");

                    nameLabel.Caption = param.Name;
                    descriptionLabel.Caption = param.Description;
                    
                    ++y;
                }
                
                paramMeta.Attach();
            }
            
            
            public void Attach(
                GMLSpecFunction gmlFn, ResourceContext context = null,
                CursorPos cursorPos = null
            )
            {
                if (this.IsDisabledByFeatureFlag(gmlFn)) { return; }
                
                StringBuilder sb = new StringBuilder(128);
                List<FunctionParameter> parameters = new List<FunctionParameter>();
                GmlCompositeType returnType = gmlFn.ReturnType;
                // Built-in spec functions are always printed with a return type, never as
                // constructors.
                bool constructor = false;
                foreach (GMLSpecFunctionParameter param in gmlFn.Parameters)
                {
                    // Spec parameters carry no default value, so no " = " part is printed for
                    // them.
                    parameters.Add(new FunctionParameter(
                        param.Name,
                        param.Type,
                        param.Optional,
                        null,
                        param.Description
                    ));
                }
                PrettyTypeFunction(sb, gmlFn.Name, parameters, returnType, constructor);
                
                Attach(
                    sb.ToString(),
                    null,
                    gmlFn.Description,
                    gmlFn.Deprecated
                );
                
                AttachParameters(parameters);
                
                // The swatch needs the parsed call under the cursor, so it is tried only when both
                // the context and the cursor were supplied and the function name is listed.
                if (context != null && cursorPos != null && interestingIdentifiers.Contains(gmlFn.Name))
                {
                    // The visitor walks the context's expressions and keeps the call whose
                    // function name token covers the cursor.
                    FindCallExpressionVisitor visitor = new FindCallExpressionVisitor(context, cursorPos);
                    context.Visit(visitor);
                    
                    IReadOnlyList<Expression> arguments = visitor.Expression?.Arguments;
                    if (arguments == null)
                    {
                        return;
                    }
                    
                    switch (gmlFn.Name)
                    {
                        case "make_colour_rgb":
                        case "make_color_rgb":
                        {
                            // Only plain number literals are read. A variable or expression
                            // argument leaves that slot null, and then no swatch is shown. Values
                            // are truncated, so 127.9 becomes 127.
                            NumberExpression arg0 = arguments.ElementAtOrDefault(0) as NumberExpression;
                            NumberExpression arg1 = arguments.ElementAtOrDefault(1) as NumberExpression;
                            NumberExpression arg2 = arguments.ElementAtOrDefault(2) as NumberExpression;
                            if (arg0 != null && arg1 != null && arg2 != null)
                            {
                                this.colourMeta.AttachColourRgb(
                                    (int) arg0.Value,
                                    (int) arg1.Value,
                                    (int) arg2.Value
                                );
                            }
                            break;
                        }
                        case "make_colour_hsv":
                        case "make_color_hsv":
                        {
                            NumberExpression arg0 = arguments.ElementAtOrDefault(0) as NumberExpression;
                            NumberExpression arg1 = arguments.ElementAtOrDefault(1) as NumberExpression;
                            NumberExpression arg2 = arguments.ElementAtOrDefault(2) as NumberExpression;
                            if (arg0 != null && arg1 != null && arg2 != null)
                            {
                                // Arguments are read as 0 to 255: hue is scaled to degrees and the
                                // other two to 0 to 1. Example: make_colour_hsv(128, 255, 255)
                                // gives h ≈ 180.7, s = 1, v = 1.
                                this.colourMeta.AttachColourHsv(
                                    (float) arg0.Value / 255.0f * 360.0f,
                                    (float) arg1.Value / 255.0f,
                                    (float) arg2.Value / 255.0f
                                );
                            }
                            break;
                        }
                    }
                }
            }
            
            public void Attach(
                GMExtensionFunctionContext extFn, ResourceContext context = null,
                CursorPos cursorPos = null
            )
            {
                StringBuilder sb = new StringBuilder(128);
                JsDoc jsDoc = extFn.Documentation;
                
                List<FunctionParameter> parameters = new List<FunctionParameter>(extFn.Parameters.Count);
                // A JSDoc return type is used only when it lists more than one type. A missing
                // one, or one with a single type, falls back to the extension's declared return
                // type.
                GmlCompositeType returnType = jsDoc?.ReturnType.Type;
                if (returnType is null || returnType.Count == 1)
                {
                    returnType = extFn.ReturnType;
                }
                bool constructor = false;
                
                for (int i = 0; i < extFn.Parameters.Count; ++i)
                {
                    GmlCompositeType paramType = extFn.Parameters[i];
                    // JSDoc entries are matched to the declared parameters by position, and a
                    // JSDoc type of only Any is replaced by the declared type.
                    if (jsDoc != null && i < jsDoc.Parameters.Count)
                    {
                        JsDocType docParam = jsDoc.Parameters[i];
                        GmlCompositeType type = docParam.Type;
                        if (type.IsOnly(eGmlType.Any))
                        {
                            type = paramType;
                        }
                        parameters.Add(new FunctionParameter(
                            docParam.Name,
                            type,
                            docParam.IsOptional,
                            docParam.Default,
                            docParam.Description
                        ));
                    }
                    else
                    {
                        // Parameters beyond the JSDoc list are named arg1, arg2 and so on from
                        // their one-based position, and get an empty description, so
                        // AttachParameters leaves them out of the grid. Example: three declared
                        // parameters with one JSDoc entry give the JSDoc name, then "arg2" and
                        // "arg3".
                        parameters.Add(new FunctionParameter(
                            "arg" + (i + 1), paramType,
                            false, null, ""
                        ));
                    }
                }
                
                PrettyTypeFunction(
                    sb,
                    extFn.Function.name,
                    parameters,
                    returnType,
                    constructor
                );
                
                // The description falls back to the extension's own help text when there is no
                // JSDoc, and deprecation falls back to false.
                Attach(
                    sb.ToString(),
                    null,
                    jsDoc?.Description ?? extFn.Function.help,
                    jsDoc?.Deprecated ?? false
                );
                
                AttachParameters(parameters);
            }
            
            public void AttachColorConstant(string value)
            {
                // Only the colour section is attached. For text that AttachColourCss rejects,
                // nothing is attached and the tooltip has no metadata.
                this.colourMeta.AttachColourCss(value);
            }
            
            public void Attach(ResourceContext userFn, string variableName = null)
            {
                StringBuilder sb = new StringBuilder(128);
                // Meta.Documentation and its ReturnType are read without null checks, so the
                // context must carry them.
                JsDoc jsDoc = userFn.Meta.Documentation;
                
                List<FunctionParameter> parameters = new List<FunctionParameter>(userFn.Meta.Parameters.Count);
                GmlCompositeType returnType = jsDoc.ReturnType.Type;
                // Same single-type fallback as for extension functions, but it falls back to the
                // context's own return type.
                if (returnType.Count == 1)
                {
                    returnType = userFn.Meta.ReturnType;
                }
                // Constructor functions end with " constructor" instead of " -> " and a return
                // type.
                bool constructor = userFn.Meta.IsConstructor;
                
                for (int i = 0; i < userFn.Meta.Parameters.Count; ++i)
                {
                   ContextMetadata.NamedParameter param = userFn.Meta.Parameters[i];
                   // A documented parameter is optional when either the code or the JSDoc marks it
                   // so. Parameters past the JSDoc list keep their declared name and type and have
                   // no description, so the grid omits them.
                   if (i < jsDoc.Parameters.Count)
                   {
                       JsDocType docParam = jsDoc.Parameters[i];
                       GmlCompositeType type = docParam.Type;
                       if (type.IsOnly(eGmlType.Any))
                       {
                           type = param.Type;
                       }
                       parameters.Add(new FunctionParameter(
                           docParam.Name,
                           type,
                           param.IsOptional || docParam.IsOptional,
                           docParam.Default,
                           docParam.Description
                       ));
                   }
                   else
                   {
                       parameters.Add(new FunctionParameter(
                           param.Name, param.Type,
                           param.IsOptional, null, null
                       ));
                   }
                }
                
                PrettyTypeFunction(
                    sb,
                    variableName ?? userFn.Name,
                    parameters,
                    returnType,
                    constructor
                );
                
                Attach(
                    sb.ToString(),
                    null,
                    jsDoc.Description,
                    jsDoc.Deprecated,
                    userFn.CallingContext?.Name
                );
                
                AttachParameters(parameters);
            }
        }
        
        /// <summary>
        /// Extends the variable frame with a tags section. The typed resource frames below call
        /// this Attach first and then add their own section after it.
        /// </summary>
        private class ResourceToolTipFrame : VariableToolTipFrame
        {
            private Label       tags;
            private AttachmentData      meta;

            
            public ResourceToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }
            
            
            protected override void AddLayout()
            {
                base.AddLayout();
                
                LoadLayout("Feather_Tooltip_ResourceMeta");
        
                tags = panel.FindGadget<Label>("tags");
       
                this.meta = this.SnapshotAttachments();
            }
            
            public void Attach(ResourceBase res)
            {
                // The signature becomes "name: Asset.<resourceType>", and IsTypeName on "Asset"
                // carries the type colour across "." to the resource type.
                Attach(
                    "Asset." + res.resourceType, res.name
                );
                
                // Tags are joined with ", ", so "ui" and "menu" give "ui, menu". The tags section
                // is skipped when there are none.
                if (res.tags.Count != 0)
                {
                    StringBuilder sb = new StringBuilder(128);
                    bool next = false;
                    foreach (string tag in res.tags)
                    {
                        if (next) { sb.Append(", "); } else { next = true; }
                        sb.Append(tag);
                    }
                    tags.Caption = sb.ToString();
                    
                    meta.Attach();
                }
            }
        }
        
        /// <summary>
        /// Sound frame: the resource sections followed by volume and audio group.
        /// </summary>
        private class SoundToolTipFrame : ResourceToolTipFrame
        {
            private Label       volume;
            private Label       audiogroup;
            private AttachmentData      meta;
            
            
            public SoundToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }
            
            
            protected override void AddLayout()
            {
                base.AddLayout();
                
                LoadLayout("Feather_Tooltip_SoundMeta");
                
                volume = panel.FindGadget<Label>("sound_volume");
                audiogroup = panel.FindGadget<Label>("sound_audiogroup");

                this.meta = this.SnapshotAttachments();
            }
            
            
            public void Attach(GMSound res)
            {
                base.Attach(res);

                // Volume is shown as a truncated percentage, so 0.755 is shown as 75%.
                volume.Caption = $"{(int) (res.volume * 100)}%";
                audiogroup.Caption = res.audioGroupId.name;
                
                meta.Attach();
            }
        }
        
        /// <summary>
        /// Shader frame: the resource sections followed by the shader type.
        /// </summary>
        private class ShaderToolTipFrame : ResourceToolTipFrame
        {
            private Label       language;
            private AttachmentData      meta;
            
            
            public ShaderToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }
            
            
            protected override void AddLayout()
            {
                base.AddLayout();
                
                LoadLayout("Feather_Tooltip_ShaderMeta");
                
                language = panel.FindGadget<Label>("shader_type");

                this.meta = this.SnapshotAttachments();
            }
            
            
            public void Attach(GMShader res)
            {
                base.Attach(res);
                
                // The label shows the eShaderType member name for the shader's type value.
                language.Caption = Enum.GetName(typeof(eShaderType), res.type);
                
                meta.Attach();
            }
        }

        /// <summary>
        /// Font frame: the resource sections followed by a live preview and the font's family,
        /// style and size.
        /// </summary>
        private class FontToolTipFrame : ResourceToolTipFrame
        {
            private Label       preview;
            private Label       family;
            private Label       style;
            private Label       size;
            private AttachmentData      meta;


            public FontToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }


            protected override void AddLayout()
            {
                base.AddLayout();

                LoadLayout("Feather_Tooltip_FontMeta");

                preview = panel.FindGadget<Label>("font_preview");
                family = panel.FindGadget<Label>("font_family");
                style = panel.FindGadget<Label>("font_style");
                size = panel.FindGadget<Label>("font_size");
                
                this.meta = this.SnapshotAttachments();
            }
            
            
            public void Attach(GMFont res)
            {
                base.Attach(res);
                
                // The preview label is drawn in the hovered font itself, at the font's own size.
                preview.FontName = res.fontName;
                preview.FontStyleName = res.styleName;
                preview.FontSize = res.size;
                // Sizes under 24 get a full sentence and sizes 24 to 47 a shorter one. From 48 up
                // the caption isn't set here, so the label keeps the text it already has.
                if (res.size < 24) {
                    preview.Caption = "The quick brown fox jumps over the lazy dog.";
                } else if (res.size < 48) {
                    preview.Caption = "The quick brown fox.";
                }
                family.Caption = res.fontName;
                style.Caption = res.styleName;
                // The size label shows the size truncated to a whole number.
                size.Caption = $"{(int)res.size}";
                
                meta.Attach();
            }
        }
        
        /// <summary>
        /// Object frame: the resource sections followed by up to three more, namely sprite and
        /// mask, settings, and parent. Only the settings section is attached every time.
        /// </summary>
        private class ObjectToolTipFrame : ResourceToolTipFrame
        {
            private Image       spritePreview;
            private Label       sprite;
            private Label       mask;

            private Label       visible;
            private Label       solid;
            private Label       persistent;
            private Label       physics;

            private Image       parentPreview;
            private Label       parent;

            private AttachmentData      spriteMeta;
            private AttachmentData      settingsMeta;
            private AttachmentData      parentMeta;
            

            public ObjectToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }


            protected override void AddLayout()
            {
                base.AddLayout();

                LoadLayout("Feather_Tooltip_ObjectMeta_Sprite");

                spritePreview = panel.FindGadget<Image>("obj_sprite_preview");
                sprite = panel.FindGadget<Label>("obj_sprite");
                mask = panel.FindGadget<Label>("obj_mask");
                
                this.spriteMeta = this.SnapshotAttachments();


                LoadLayout("Feather_Tooltip_ObjectMeta_Settings");
                
                visible = panel.FindGadget<Label>("obj_visible");
                solid = panel.FindGadget<Label>("obj_solid");
                persistent = panel.FindGadget<Label>("obj_persistent");
                physics = panel.FindGadget<Label>("obj_physics");
                
                this.settingsMeta = this.SnapshotAttachments();


                LoadLayout("Feather_Tooltip_ObjectMeta_Parent");
                
                parentPreview = panel.FindGadget<Image>("obj_parent_preview");
                parent = panel.FindGadget<Label>("obj_parent");
                
                this.parentMeta = this.SnapshotAttachments();
            }
            
            
            public void Attach(GMObject res)
            {
                base.Attach(res);

                // The sprite section appears when either a sprite or a mask is set; a missing one
                // is labelled "No Sprite" or "Same As Sprite".
                if (res.spriteId != null || res.spriteMaskId != null)
                {
                    spritePreview.ImagePath = ObjSpritePath(res);
                    this.sprite.Caption = res.spriteId?.name ?? "No Sprite";
                    this.mask.Caption = res.spriteMaskId?.name ?? "Same As Sprite";
                    this.spriteMeta.Attach();
                }
                
                // The four flags are shown as "Yes" or "No" each time this Attach runs.
                this.visible.Caption = YesOrNo(res.visible);
                this.solid.Caption = YesOrNo(res.solid);
                this.persistent.Caption = YesOrNo(res.persistent);
                this.physics.Caption = YesOrNo(res.physicsObject);
                this.settingsMeta.Attach();

                if (res.parentObjectId != null)
                {
                    // The parent's preview uses the parent object's own sprite, taken through
                    // ObjSpritePath.
                    this.parentPreview.ImagePath = ObjSpritePath(res.parentObjectId);
                    this.parent.Caption = res.parentObjectId?.name ?? "No Object";
                    this.parentMeta.Attach();
                }
            }

            private static string YesOrNo(bool yes)
            {
                if (yes) { return "Yes"; }
                return "No";
            }
            
            /// <summary>
            /// Returns the composite image path of the sprite's first frame, or the default icon
            /// when there is no sprite or the sprite has no frames.
            /// </summary>
            private static string ObjSpritePath(GMObject res)
            {
                if (res?.spriteId != null) {
                    GMSpriteFrame frame = res.spriteId?.frames?.FirstOrDefault();
                    if (frame != null) {
                        return frame.adapter<GMSpriteFrameAdapter>().GetCompositePath();
                    }
                }
                return ImageManager.IconImagePath + "icon_default.png";
            }
        }
        
        /// <summary>
        /// Sprite frame: the resource sections followed by a scaled preview and the sprite's size,
        /// frame count, collision and origin.
        /// </summary>
        private class SpriteToolTipFrame : ResourceToolTipFrame
        {
            /// <summary>
            /// Longest preview side allowed, in DPI pixels.
            /// </summary>
            private const int IMAGE_MAX_SIZE = 250;

            private Image previewImage;

            private Label       spriteType;
            private Label       spriteResolution;
            private Label       imageNumber;

            private Label       collisionType;
            private Label       collisionBox;
            private Label       spriteOrigin;

            private AttachmentData      meta;

            public SpriteToolTipFrame(StackPanel stackPanel, IntellisenseToolTipFrameSharedData sharedData) : base(stackPanel, sharedData)
            {
            }


            protected override void AddLayout()
            {
                base.AddLayout();

                LoadLayout("Feather_Tooltip_SpriteMeta");

                previewImage = panel.FindGadget<Image>("sprite_preview");
                spriteType = panel.FindGadget<Label>("sprite_type");
                spriteResolution = panel.FindGadget<Label>("sprite_resolution");
                imageNumber = panel.FindGadget<Label>("sprite_subimg");

                collisionType = panel.FindGadget<Label>("sprite_collision_type");
                collisionBox = panel.FindGadget<Label>("sprite_collision_box");
                spriteOrigin = panel.FindGadget<Label>("sprite_origin");
                
                meta = SnapshotAttachments();
            }


            public void Attach(GMSprite res)
            {
                base.Attach(res);
                GMSpriteFrame frame = res.frames.FirstOrDefault();
                
                // A sprite with no frames shows only the resource sections.
                if (frame != null)
                {
                    var framePath = frame.adapter<GMSpriteFrameAdapter>().GetCompositePath();

                    int width = res.width;
                    int height = res.height;

                    // A large sprite is scaled by the smaller of the two ratios, so both sides fit
                    // within 250 and the aspect ratio is kept. Example: 500×200 gives ratios 0.5
                    // and 1.25, so the scale is 0.5 and the preview is 250×100. Smaller images
                    // keep their size.
                    if (width > IMAGE_MAX_SIZE || height > IMAGE_MAX_SIZE)
                    {
                        float wScale = (float) IMAGE_MAX_SIZE / width;
                        float hScale = (float) IMAGE_MAX_SIZE / height;

                        float scale = wScale < hScale ? wScale : hScale;

                        width = (int) (width * scale);
                        height = (int) (height * scale);
                    }

                    previewImage.ImagePath = framePath;
                    previewImage.Width = new GUIAlignmentInput(width, eGUIAlignmentMode.DPIPixels, false);
                    previewImage.Height = new GUIAlignmentInput(height, eGUIAlignmentMode.DPIPixels, false);

                    spriteType.Caption = res.type.ToString();
                    // The resolution label shows the sprite's real size, not the preview size.
                    spriteResolution.Caption = $"{res.width} px, {res.height} px";
                    imageNumber.Caption = $"{res.frames.Count()}";
                    
                    // Collision kinds with no entry show "Unknown". An origin with no named
                    // position falls back to its coordinates, for example "16 px, 8 px".
                    collisionType.Caption = CollisionMode(res.collisionKind) ?? "Unknown";
                    collisionBox.Caption = $"{res.bbox_left} px, {res.bbox_top} px, {res.bbox_right} px, {res.bbox_bottom} px";
                    spriteOrigin.Caption = OriginMode(res.origin) ?? $"{res.xorigin} px, {res.yorigin} px";

                    meta.Attach();
                }
            }
            
            private static string CollisionMode(eSpriteColKind collision)
            {
                return collision switch
                {
                    eSpriteColKind.Rectangle => "Rectangle",
                    eSpriteColKind.Ellipse => "Ellipse",
                    eSpriteColKind.Diamond => "Diamond",
                    eSpriteColKind.Precise => "Precise",
                    eSpriteColKind.PrecisePerFrame => "Precise Per Frame",
                    eSpriteColKind.RectangleRotated => "Rectangle With Rotation",
                    _ => null
                };
            }
            
            private static string OriginMode(eOrigin origin)
            {
                return origin switch
                {
                    eOrigin.TopLeft => "Top Left",
                    eOrigin.TopCentre => "Top Centre",
                    eOrigin.TopRight => "Top Right",
                    eOrigin.MiddleLeft => "Middle Left",
                    eOrigin.MiddleCentre => "Middle Centre",
                    eOrigin.MiddleRight => "Middle Right",
                    eOrigin.BottomLeft => "Bottom Left",
                    eOrigin.BottomCentre => "Bottom Centre",
                    eOrigin.BottomRight => "Bottom Right",
                    _ => null
                };
            }
        }
        
        /// <summary>
        /// Walks a context's expressions to find the call whose function name lies under the
        /// cursor; Expression stays null when no call matches.
        /// </summary>
        private class FindCallExpressionVisitor : ContextualVisitor
        {
            private CursorPos cursor;

            public CallExpression Expression { get; private set; }


            public FindCallExpressionVisitor(ResourceContext context, CursorPos target) : base(context)
            {
                this.cursor = target;
                this.Expression = null;
            }
            
            public override int Visit(CallExpression expression)
            {
                Token t = expression.FunctionToken;
                // The cursor is shifted by one before it is compared with the token's line and
                // column, and the range includes the position just past the name. Example: a
                // 15-character name at token Column 4 covers 5 to 20, so cursor columns 4 to 19
                // match.
                if (t.Line == cursor.Line + 1)
                {
                    int start = t.Column + 1;
                    int end = start + t.Value.Length;
                    if (cursor.Column + 1 >= start && cursor.Column + 1 <= end)
                    {
                        Expression = expression;
                        // Returning without calling base.Visit stops the walk from going into the
                        // matched call's arguments.
                        return 0;
                    }
                }
                
                return base.Visit(expression);
            }

            public override int Visit(BlockExpression expression)
            {
                Token t = expression.StartToken ?? expression.EndToken;
                // Blocks that start on a line after the cursor are skipped without visiting their
                // contents; when the start token is missing, the end token is used instead.
                if (t != null && t.Line > cursor.Line + 1)
                {
                    return 0;
                }
                
                return base.Visit(expression);
            }
        }
        
        
        #region Static Constructor
        
        static IntellisenseToolTip()
        {
            // Editor colours are read once, the first time the class is used, and every signature
            // label colour comes from this object.
            codeEditorColors = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<CodeEditorSettings>().Colours;
        }

        #endregion

        #region Main GUI

        public int GetWidth(DocumentView file)
        {
            // The plugin takes no gutter width and draws nothing; its work is done in the editor
            // event handlers that Setup hooks.
            return 0;
        }
    
        public void Setup(DocumentView file, ResourceBase res, float left)
        {
            // Without a resource, neither the handlers nor the window are set up.
            if (res == null) { return; }

            // Handlers are hooked only the first time a view id is seen, and only when the viewer
            // is a TextEditorPanel.
            if (!documents.ContainsKey(file.ViewId))
            {
                TextEditorPanel textEditor = file.Viewer as TextEditorPanel;
                if (textEditor != null)
                {
                    textEditor.OnMouseOver.DoEveryTime((_x, _y, _b) => {
                        TextEditorPanel panel = file.Viewer as TextEditorPanel;
                        OnPanelMouseOver(panel, _x, _y, _b);
                    });
                    textEditor.OnLeave.DoEveryTime((_x, _y, _b) => {
                        // Leaving the editor clears hasMetadata before dismissing the popup.
                        hasMetadata = false;
                        DismissWindow();
                    });
                    textEditor.OnMouseDown.DoEveryTime((_x, _y, _b) => {
                        DismissWindow();
                        // Resetting m_mouseMoved after a click keeps the popup from coming back
                        // until the mouse has moved.
                        m_mouseMoved = false;
                    });
                    textEditor.OnKeyDown.DoEveryTime((
                        Key _key, uint _scanCode, KeyModifiers _modifiers, bool _repeat
                    ) => {
                        if ((_modifiers & (KeyModifiers.LeftControl | KeyModifiers.RightControl)) != 0) { return false; } // Don't dismiss for shortcuts
                        if (_key == Key.LEFTSHIFT || _key == Key.RIGHTSHIFT) { return false; } // Just using shift to multi-select
                        // Any other key dismisses the popup and, like a click, waits for mouse
                        // movement before it can reappear.
                        DismissWindow();
                        m_mouseMoved = false;
                        return false;
                    });
                    // The view id is copied into a local, so the destroy handler removes the entry
                    // for this view.
                    var viewId = file.ViewId;
                    textEditor.OnDestroyed.DoEveryTime(_sender => documents.Remove(viewId));
                    documents.Add(file.ViewId, file);
                }
            }

            // The window and every frame are built only on the first Setup that gets this far;
            // later calls only hook new views.
            if (window == null)
            {
                WindowOffsetX = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.DPIPixels, true);
                WindowOffsetTopY = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.DPIPixels, true);
                WindowOffsetBottomY = new GUIAlignmentInput(3.0f, eGUIAlignmentMode.DPIPixels, true);
                
                XmlElement layout = LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Feather_Tooltip"));
                // When the layout is missing, window stays null, so the mouse handlers return
                // early and no tooltip appears.
                if (layout == null)
                {
                    YYDebug.Assert(false, "Failed to retrieve Feather tooltip layout");
                    return;
                }
                
                this.window = new PopupWindow();
                window.StyleName = "feather_tooltip";
                window.AddLayout(layout);
                window.LayoutCreated();
                
                m_rootPanel = window.FindGadget<StackPanel>("root_panel");
                m_rootPanel.OnRender.DoEveryTime(m_rootPanel.RenderContent);
               
                
                this.panel = new StackPanel();
                this.panel.StyleName = "feather_intelli_panel";
                this.panel.Left = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.DPIPixels);
                this.panel.Top = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.DPIPixels);
                
                this.m_messagePanel = new StackPanel();
                this.m_messagePanel.StyleName = "feather_message_panel";
                this.m_messagePanel.Left = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.DPIPixels);
                this.m_messagePanel.Top = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.DPIPixels);
                
                // Messages are added before metadata, which is the order used while the window
                // sits below the cursor.
                m_rootPanel.AddChildGadget(m_messagePanel);
                m_rootPanel.AddChildGadget(this.panel);
                
                this.toolTipSharedData = new IntellisenseToolTipFrameSharedData();
                
                // Each constructor detaches the previous frame, then loads and snapshots its own
                // layouts. After the last one the panel is empty, but the shared data still names
                // the sprite frame until the first UpdateMetadataContent clears it.
                this.functionToolTip = new FunctionToolTipFrame(this.panel, this.toolTipSharedData);
                this.variableToolTip = new VariableToolTipFrame(this.panel, this.toolTipSharedData);
                this.resourceToolTip = new ResourceToolTipFrame(this.panel, this.toolTipSharedData);
                this.soundToolTip = new SoundToolTipFrame(this.panel, this.toolTipSharedData);
                this.shaderToolTip = new ShaderToolTipFrame(this.panel, this.toolTipSharedData);
                this.fontToolTip = new FontToolTipFrame(this.panel, this.toolTipSharedData);
                this.objectToolTip = new ObjectToolTipFrame(this.panel, this.toolTipSharedData);
                this.spriteToolTip = new SpriteToolTipFrame(this.panel, this.toolTipSharedData);
            }
        }

        public bool RequiresRender(DocumentView file, ResourceBase res)
        {
            return false;
        }

        public void RenderLine(DocumentView file, int lineNumber, rect pluginArea, rect fullLineArea, bool readOnly, int foldedLines)
        {
        }
 
        private void OnPanelMouseOver(TextEditorPanel _panel, float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // Not available
            if (this.window == null)
            {
                return;
            }
            
            // The popup is kept closed while the editor is showing a debug view.
            if (_panel.ActiveDebugView)
            {
                DismissWindow();
                return;
            }

            if (!windowIsActive)
            {
                // Hidden state: a still event after movement starts the timer, and a later still
                // event at least TICK_HOVER_MS after that resolves the content and shows the
                // popup. Any movement resets the timer and marks the mouse as moved.
                if (_mousex == m_lastMousePos.x && _mousey == m_lastMousePos.y)
                {
                    if (m_mouseMoved)
                    {
                        if (!m_hoverStartTime.HasValue)
                        {
                            m_hoverStartTime = DateTime.Now;
                        }
                        else if ((DateTime.Now - m_hoverStartTime.Value).TotalMilliseconds >= TICK_HOVER_MS)
                        {
                            // Metadata is resolved before the check below, so hasMetadata reflects
                            // the name under the mouse now. The popup opens for messages, metadata
                            // or both, but not when the message list is null.
                            IReadOnlyList<LintMessage> messageList = MessageHighlighter.GetActiveMessages(_panel.DocumentView);
                            UpdateMetadataContent(_panel.DocumentView.GetDocument(), _panel, _mousex, _mousey);
                            if (messageList != null && (messageList.Any() || hasMetadata))
                            {
                                // Offsets are converted from layout units to screen values, and an
                                // unset offset counts as 0.
                                float offsetX = WindowOffsetX == null ? 0.0f : GUILayout.CalculateValue(WindowOffsetX, 0.0f, 0.0f, 1.0f);
                                float offsetTop = WindowOffsetTopY == null ? 0.0f : GUILayout.CalculateValue(WindowOffsetTopY, 0.0f, 0.0f, 1.0f);
                                float offsetBottom = WindowOffsetBottomY == null ? 0.0f : GUILayout.CalculateValue(WindowOffsetBottomY, 0.0f, 0.0f, 1.0f);
                            
                                float popupX = WindowManager.MouseX + offsetX;
                                float popupY = WindowManager.MouseY;
                                point cursorOffset = new point();
                                
                                // The mouse position is converted to editor coordinates only to
                                // get cursorOffset; popupX and popupY come from WindowManager's
                                // own mouse position.
                                _panel.Layout.ConvertRelativePositionToGadgetOrigin((int) _mousex, (int) _mousey, out _mousex, out _mousey);
                                _panel.ClipPosToCursorPos((int) _mousex, (int) _mousey, out int _, out int line, cursorOffset);
                                
                                UpdateWindowContent(messageList, hasMetadata);
                                // The x and y fields of cursorOffset are added as the top and
                                // bottom anchor offsets respectively.
                                DisplayWindow(popupX, popupY + cursorOffset.x + offsetTop, popupY + cursorOffset.y + offsetBottom);
                            }
                        }
                    }
                }
                else
                {
                    this.m_hoverStartTime = null;
                    this.m_mouseMoved = true;
                }
            }
            else
            {
                // Shown state: content is resolved on every event. The popup is dismissed when
                // neither messages nor metadata remain, or when the metadata name no longer
                // matches the one shown; otherwise it is refreshed in place.
                IReadOnlyList<LintMessage> messageList = MessageHighlighter.GetActiveMessages(_panel.DocumentView);
                UpdateMetadataContent(_panel.DocumentView.GetDocument(), _panel, _mousex, _mousey);
                if ((messageList == null || !messageList.Any()) && !hasMetadata ||
                    (hasMetadata && this.m_metaDisplayName != this.nameUnderCursor))
                {
                    DismissWindow();
                }
                else
                {
                    UpdateWindowContent(messageList, hasMetadata);
                }
            }
            
            m_lastMousePos.x = _mousex;
            m_lastMousePos.y = _mousey;
        }
        
        private void UpdateWindowContent(IReadOnlyList<LintMessage> _msgList, bool _hasMetaData)
        {
            if (_msgList.Count > 0)
            {
                int hash = 1;
                foreach (LintMessage msg in _msgList)
                {
                    // The hash depends on order: two messages hashing to a and b give (31 + a) *
                    // 31 + b, so the same messages in a different order count as a change.
                    hash = hash * 31 + msg.GetHashCode();
                }
                if (m_msgHash != hash)
                {
                    m_msgHash = hash;
                    m_messagePanel.RemoveStackedGadgets(true);
                    int y = 0;
                    foreach (LintMessage msg in _msgList)
                    {
                        StackPanel stack = new StackPanel { StyleName = "error_msg_stack" };
                        Image icon = new Image { StyleName = "error_msg_icon" };
                        if (this.lintIcons.ContainsKey(msg.Type))
                        {
                            icon.ImagePath = this.lintIcons[msg.Type];
                        }
                        Label text = new Label(msg.Code + " - " + msg.Content);
                        stack.AddChildGadget(icon);
                        stack.AddChildGadget(text);
                        // Rows after the first get a 4 DPI pixel top margin.
                        if (y > 0)
                        {
                            stack.MarginTop = new GUIAlignmentInput(4.0f, eGUIAlignmentMode.DPIPixels, true);
                        }
                        m_messagePanel.AddChildGadget(stack);
                        ++y;
                    }
                }

                // The panel is inserted only when it is detached. Messages go at index 0 (the
                // front) when the window is below the cursor and at -1 when it is above, and
                // metadata takes the opposite slot, so messages sit next to the hovered line.
                if (this.m_messagePanel.parent == null)
                {
                    int setIndex = this.windowIsAbove ? -1 : 0;
                    this.m_rootPanel.AddChildGadget(this.m_messagePanel, setIndex);
                }
            }
            else
            {
                // An empty list detaches the message panel but keeps m_msgHash, so when the same
                // messages return their rows are not rebuilt.
                this.m_messagePanel.RemoveFromParent();
            }
            
            if (_hasMetaData)
            {
                int setIndex = this.windowIsAbove ? 0 : -1;
                this.m_rootPanel.AddChildGadget(this.panel, setIndex);
            }
            else
            {
                this.panel.RemoveFromParent();
            }
        }
        
        private void DisplayWindow(float x, float ytop, float ybottom)
        {
            if (window == null) { return; }
            this.m_displayPosTop = ytop;
            this.m_displayPosBottom = ybottom;
            
            // The name is kept for the mismatch check that OnPanelMouseOver makes while the window
            // is open.
            this.m_metaDisplayName = hasMetadata ? nameUnderCursor : null;
            
            ForgetGadgetScaling(window);
            // Turns off mouse event handling on the window's gadgets before it opens.
            this.window.TraverseGadgets((_g) => {
                _g.HandleMouseEvents = false;
                return true;
            }, true);

            // The popup opens at the bottom anchor, and Window_LayoutUpdate may move it above the
            // line later.
            window.ActivateAt(new point(x, ybottom), null, false, false, WindowManager.MouseOverDesktopID);

            this.windowIsActive = true;
            this.windowIsAbove = false;
            // This handler is added only here, when the window was inactive, and removed in
            // DismissWindow, so it is never registered twice.
            window.OnLayoutUpdate.DoEveryTime(Window_LayoutUpdate);
        }
        
        private void DismissWindow()
        {
            // Does nothing when the window was never built or is already dismissed.
            if (this.window == null || !this.windowIsActive) { return; }
            
            this.window.OnLayoutUpdate.Remove(Window_LayoutUpdate);
            
            window.DeactivatePopup();

            this.windowIsActive = false;
            // Clearing the start time makes the next show wait for the full hover delay again.
            this.m_hoverStartTime = null;
        }

        private void UpdateMetadataContent(Document doc, TextEditorPanel _panel,
            float _mousex, float _mousey)
        {
            // Not created
            if (window == null)
            {
                return;
            }
            
            // Reset first, so every early return below leaves it false.
            hasMetadata = false;
            
            // Get a name under the cursor pos from mouse pos
            _panel.Layout.ConvertRelativePositionToGadgetOrigin((int) _mousex, (int) _mousey, out _mousex, out _mousey);
            _panel.ClipPosToCursorPos((int) _mousex, (int) _mousey, out int x, out int line, null);
            int charPos = _panel.DocumentView.DisplayXToCharPos(x, line);
            // A character position of 0 or less, a negative line, a line scrolled above the view,
            // or a line past the end of the document all leave no metadata.
            if (charPos <= 0 || line < 0 || line < _panel.TopLine || line >= _panel.DocumentView.GetDocument().GetLineCount())
            {
                return;
            }
            
            string name = _panel.GetVariableNameAtPosition(line, x);
            if (string.IsNullOrWhiteSpace(name))
            {
                // Cleared so that hovering the same name again later counts as a change.
                nameUnderCursor = null;
                return;
            }

            // Resolution runs only when the name or the line has changed. Otherwise the frame
            // already attached stays current, and hasMetadata below comes out true again.
            if (name != this.nameUnderCursor || line != this.lineUnderCursor)
            {
                if (line != this.lineUnderCursor)
                {
                    // Moving to a new line closes the popup, so it reopens only after the hover
                    // delay.
                    DismissWindow();
                }
                
                // The previous frame is detached before resolving, so if nothing attaches, IsEmpty
                // reports that there is no metadata.
                this.toolTipSharedData?.DetachCurrent();
                // The subresource's context is used when the document has one. Without a project
                // the context is null and nothing is resolved.
                ResourceContext localContext = FeatherModule.Instance.Project?.Contexts[doc.Subresource ?? doc.Resource];
                if (localContext != null)
                {
                    try
                    {
                        CursorPos cursorPos = new CursorPos
                        {
                            Line = line,
                            Column = charPos
                        };
                        ResolveMetadata(doc, name, cursorPos, localContext);
                    }
                    catch (Exception e)
                    {
                        // Failures while resolving are logged and swallowed, and whatever was
                        // attached before the exception still counts as metadata.
                        Log.WriteLine(eLog.All, e.Message + "\r\n" + e.StackTrace);
                    }
                }
            }
            this.nameUnderCursor = name;
            this.lineUnderCursor = line;
            // Comes out true exactly when some frame is current, and false when the shared data
            // doesn't exist.
            this.hasMetadata = !this.toolTipSharedData?.IsEmpty() ?? false;
        }

        private void Window_LayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
        {
            // Only layout passes that actually updated are handled.
            if (!_updated)
            {
                return;
            }
            
            // Content areas of 1 pixel or less, such as the size ForgetGadgetScaling sets, are
            // ignored.
            if (_contentArea.w <= 1.0f || _contentArea.h <= 1.0f)
            {
                return;
            }

            // A 50 DPI pixel margin, in screen units, is kept from the right edge. Example: screen
            // width 1920, margin 50, content at left 1600 with width 400 reaches 2050, which is
            // over 1920, so left becomes 1920 − 50 − 400 = 1470.
            float margin = 50 * GUILayout.DPIPixelToScreenConversion;
            float?  left = null;
            float?  top = null;
            
            float contentRight = _contentArea.left + _contentArea.w + margin;
            float contentBottom = _contentArea.top + _contentArea.h;
            
            if (contentRight > WindowManager.Width)
            {
                left = WindowManager.Width - margin - _contentArea.w;
                window.Left = new GUIAlignmentInput(left.Value, eGUIAlignmentMode.DPIPixels, false);
            }

            if (!this.windowIsAbove)
            {
                if (contentBottom > WindowManager.Height)
                {
                    // The popup's bottom is placed at the top anchor. Example: anchor 700 and
                    // content height 200 give top 500.
                    top = this.m_displayPosTop - _contentArea.h;
                    this.window.Top = new GUIAlignmentInput(top.Value, eGUIAlignmentMode.DPIPixels, false);
                    this.windowIsAbove = true;
                }
            }
            else
            {
                // Once the popup is above, its top is recalculated on each update so content that
                // changes height stays above the line; only a changed value moves it.
                float newTop = this.m_displayPosTop - _contentArea.h;
                if (newTop != this.window.Top.value)
                {
                    top = newTop;
                }
            }

            // Layout areas are shifted by the difference between the new position and the current
            // content position.
            if (left.HasValue || top.HasValue)
            {
                float adjustX = left.HasValue ? left.Value - _contentArea.left : 0;
                float adjustY = top.HasValue ? top.Value - _contentArea.top : 0;
                window.Layout.AdjustAreaPositions(adjustX, adjustY);
            }
        }

        private static void ForgetGadgetScaling(GUIBase gadget)
        {
            // Width and height are set to 1 DPI pixel as absolute values.
            gadget.Width = new GUIAlignmentInput(1.0f, eGUIAlignmentMode.DPIPixels, false);
            gadget.Height = new GUIAlignmentInput(1.0f, eGUIAlignmentMode.DPIPixels, false);
        }

        #endregion
        
        #region Feather Resolution

        
        private void ResolveMetadata(Document doc, string fullPath, CursorPos cursorPos, ResourceContext localContext)
        {
            // Do some special case formatting for colours
            if (fullPath.StartsWith("#"))
            {
                // Any hovered text that starts with '#' goes to the colour parser. Words it
                // rejects, such as "#region", end here with nothing attached.
                this.functionToolTip.AttachColorConstant(fullPath);
                return;
            }
            
            // Get the context stuff for the beginning of the expression, and update the local context if needed.
            ContextUtility.ResolveContextAtPosition(
                localContext, cursorPos.Line, cursorPos.Column,
                out localContext, out ResourceContext globalContext, out ResourceContext selfContext
            );
            
            (GmlVariable targetVariable, string hoverVarName, _) = ContextUtility.ResolveVariableFromPath(
                fullPath, localContext, globalContext, selfContext
            );

            // Check local variable
            if (targetVariable != null) 
            {
                // Each branch returns after attaching. Cases that break fall through to the
                // generic variable tooltip after the switch.
                switch (targetVariable.Type.Type)
                {
                    // Class/function
                    case eGmlType.Callable:
                        {
                            // Callables are tried as a built-in spec function by specifier, then a
                            // project extension function, then a user function context, and
                            // finally shown as a plain variable.
                            if (targetVariable.Type.Specifier != null &&
                                LanguageSpec.Spec.TryGetFunction(targetVariable.Type.Specifier, out GMLSpecFunction fn))
                            {
                                this.functionToolTip.Attach(fn, localContext, cursorPos);
                            }
                            else if (targetVariable.Type.Specifier != null && 
                                     localContext.Project.ExtensionFunctions.TryGetValue(targetVariable.Type.Specifier,
                                         out GMExtensionFunctionContext extFn))
                            {
                                this.functionToolTip.Attach(extFn, localContext, cursorPos);
                            }
                            else if (targetVariable.Type.Context != null)
                            {
                                this.functionToolTip.Attach(targetVariable.Type.Context, targetVariable.Identifier);
                            }
                            else
                            {
                                variableToolTip.Attach(targetVariable, hoverVarName);
                            }
                            
                            return;
                        }
                    case eGmlType.Asset:
                        {
                            // Assets are looked up by identifier and shown in the frame for their
                            // resource type, with the generic resource frame for other kinds. A
                            // name that isn't found breaks to the generic variable tooltip.
                            ResourceBase baseRes = ProjectInfo.Current.FindResourceByName(targetVariable.Identifier, null);
                            if (baseRes != null)
                            {
                                switch (baseRes)
                                {
                                    case GMSound sound:   this.soundToolTip.Attach(sound); return;
                                    case GMShader shader: this.shaderToolTip.Attach(shader); return;
                                    case GMFont font:     this.fontToolTip.Attach(font); return;
                                    case GMObject obj:    this.objectToolTip.Attach(obj); return;
                                    case GMSprite sprite: this.spriteToolTip.Attach(sprite); return;
                                }

                                this.resourceToolTip.Attach(baseRes);
                                return;
                            }
                            break;
                        }
                    default:
                    {
                        if (targetVariable.Type == GmlType.Instance)
                        {
                            // This is kind of hacky and relies on how the compiler
                            // returns instance variables, which can be spoofed
                            if (targetVariable.Type.Context != null)
                            {
                                // An instance whose context name matches an object resource is
                                // shown with the object tooltip; other instances get the variable
                                // tooltip.
                                ResourceBase attachedRes = ProjectInfo.Current.FindResourceByName(
                                    targetVariable.Type.Context.Name, null
                                );
                                if (attachedRes is GMObject instanceObj)
                                {
                                    this.objectToolTip.Attach(instanceObj);
                                    return;
                                }
                            }
                            
                            this.variableToolTip.Attach(targetVariable, hoverVarName);
                            return;
                        }
                        
                        // User defined macro
                        if (localContext.Project.Macros.TryGetValue(fullPath, out GmlMacro macro))
                        {
                            // ReprintBuilder rebuilds the macro body text from its tokens. The
                            // "#macro" prefix is then coloured as a keyword by
                            // GenerateLabelsForSignature.
                            string sig = ReprintBuilder.Build(macro.BodyTokens);
                            this.variableToolTip.Attach(
                                $"#macro {fullPath} {sig}");
                            return;
                        }

                        // Some kind of constant?
                        if (targetVariable.Identifier != "self" &&
                            targetVariable.Identifier != "other" &&
                            targetVariable.Identifier != "global" &&
                            LanguageSpec.Spec.TryGetConstant(targetVariable.Identifier, out GMLSpecConstant constant))
                        {
                            // self, other and global are excluded from the constant lookup, so
                            // they never get the constant tooltip.
                            this.variableToolTip.Attach(constant);
                            return;
                        }
                        
                        // Some built in variable stuffs
                        if (LanguageSpec.Spec.IsVariableVisibleIn(targetVariable.Identifier, targetVariable.Context, targetVariable.Context) &&
                            !LanguageSpec.Spec.IsArgumentLiteral(targetVariable.Identifier) &&
                            LanguageSpec.Spec.TryGetVariable(targetVariable.Identifier, out GMLSpecVariable builtInVariable))
                        {
                            // A built-in variable is shown only when it is visible in the
                            // variable's own context and isn't an argument literal.
                            this.variableToolTip.Attach(builtInVariable);
                            return;
                        }
                        
                        // Enum variable
                        if (targetVariable.Context.Type == ContextType.Enum)
                        {
                            // A variable whose context is an enum is shown as "Enum.Member: Real".
                            this.variableToolTip.AttachEnumValue(targetVariable);
                            return;
                        }

                        break;
                    }
                }
                
                // Every case that breaks ends here with the generic variable signature.
                this.variableToolTip.Attach(targetVariable, hoverVarName);
            }
            // Not a local variable
            else
            {
                // Macros
                if (localContext.Project.Macros.TryGetValue(fullPath, out GmlMacro macro))
                {
                    // With no variable resolved, only a project macro of that exact name produces
                    // a tooltip; anything else leaves no metadata.
                    string sig = ReprintBuilder.Build(macro.BodyTokens);
                    this.variableToolTip.Attach(
                        $"#macro {fullPath} {sig}");
                }
            }
        }
        
        #endregion

        #region PrettyType

        private static void PrettyTypeWriteNewLine(StringBuilder sb)
        {
            // Starts a new line indented by two spaces per entry on prettyPrintStack.
            sb.AppendLine();
            sb.Append(new string(' ', prettyPrintStack.Count * 2));
        }

        private static void PrettyTypeFunction(
            StringBuilder sb, string name, IReadOnlyList<FunctionParameter> parameters,
            GmlCompositeType returnType, bool constructor = false)
        {
            // A function already being printed further up prints as "...", so a signature whose
            // types refer back to it ends there.
            if (prettyPrintFunctionStack.Contains(name))
            {
                sb.Append("...");
            }
            else
            {
                bool multiline;
                string[] written;
                int charCount, charLimit;
                StringBuilder paramText;
                
                if (string.IsNullOrWhiteSpace(name))
                {
                    sb.Append("Function");
                }
                else
                {
                    // Only the text after the last '$' is kept, so "x$y" prints as "function y(".
                    int dollarIndex = name.LastIndexOf('$');
                    if (dollarIndex != -1)
                    {
                        ++dollarIndex;
                        name = name.Substring(dollarIndex, name.Length - dollarIndex);
                    }

                    sb.Append("function ");
                    sb.Append(name);   
                }
                sb.Append('(');
                
                // The name guards against recursion while parameter types are printed, and the
                // null entry deepens the indent for parameter lines and nested type text.
                prettyPrintFunctionStack.Push(name);
                prettyPrintStack.Push(null);
                multiline = false;
                written = new string[parameters.Count];
                // The running length starts at the name's length and is compared with a limit of
                // 75 characters.
                charCount = name?.Length ?? 0;
                charLimit = 75;
                paramText = new StringBuilder(128);
                
                for (int i = 0; i < parameters.Count; ++i)
                {
                    paramText.Clear();
                    FunctionParameter param = parameters[i];

                    string paramName = param.Name;
                    if (string.IsNullOrWhiteSpace(paramName))
                    {
                        paramName = $"argument{i}";
                    }
                    
                    if (param.Optional)
                    {
                        paramText.Append('[');
                    }
                    
                    paramText.Append(paramName);
                    paramText.Append(": ");
                    // A parameter with several types lists them joined by " OR ".
                    paramText.Append(string.Join(" OR ", param.Type.Types.Select(x => PrettyTypeName(x))));
                    
                    if (!string.IsNullOrWhiteSpace(param.Default))
                    {
                        paramText.Append(" = ");
                        paramText.Append(param.Default);
                    }
                    
                    if (param.Optional)
                    {
                        paramText.Append(']');
                    }
                    
                    string elem = paramText.ToString();
                    // Lengths are added until the running total reaches 75, and any parameter
                    // after that switches the whole list to one parameter per line. Example: name
                    // "f" with two 40-character parameters gives 41, then 81, and stays on one
                    // line; a third parameter would find 81 ≥ 75 and go multiline. A parameter
                    // whose text contains a line break, such as a multi-line struct type, also
                    // forces multiline.
                    if (charCount < charLimit)
                    {
                        charCount += elem.Length;
                    }
                    else
                    {
                        multiline = true;
                    }
                    
                    if (!multiline)
                    {
                        if (elem.Contains('\n') || elem.Contains('\r'))
                        {
                            multiline = true;
                        }
                    }
                    
                    written[i] = elem;
                }

                // In multiline mode each parameter starts on a new line, indented one level deeper
                // than the closing parenthesis, which is written after the pop.
                for (int i = 0; i < written.Length; ++i)
                {
                    if (multiline)
                    {
                        PrettyTypeWriteNewLine(sb);
                    }
                    sb.Append(written[i]);
                    if (i < written.Length - 1)
                    {
                        sb.Append(", ");
                    }
                }

                prettyPrintStack.Pop();
                if (multiline)
                {
                    PrettyTypeWriteNewLine(sb);
                }
                sb.Append(')');

                // Example output: "function f([a: Real = 0]) -> Real", or "function V(x: Real)
                // constructor" for a constructor.
                if (constructor)
                {
                    sb.Append(" constructor");
                }
                else
                {
                    sb.Append(" -> ");
                    sb.Append(string.Join(" OR ", returnType.Types.Select(x => PrettyTypeName(x))));
                }
                
                prettyPrintFunctionStack.Pop();
            }
        }

        private static void PrettyTypeEnum(StringBuilder sb, ResourceContext context)
        {
            // Enum members are read from the context's instance variables, in the collection's
            // order.
            Dictionary<string, GmlVariable>.ValueCollection members = context.Meta.InstanceVariables.Values;
            int charLimit, charCount;

            charLimit = 75;
            // The count starts at the limit, so the first member always starts on a new line.
            charCount = charLimit;
            
            sb.Append("Enum {");
            if (members.Count > 0)
            {
                prettyPrintStack.Push(context);
                foreach (GmlVariable member in members)
                {
                    // The line wraps when the next member would bring the count to 75 or more.
                    // Every member, including the last, is followed by ", ". Example: members A
                    // and B give "Enum {", a new indented line "A, B, ", then "}" on its own line.
                    // An enum with no members prints "Enum { }".
                    if (charCount + member.Identifier.Length >= charLimit)
                    {
                        PrettyTypeWriteNewLine(sb);
                        charCount = 0;
                    }
                    
                    sb.Append(member.Identifier);
                    sb.Append(", ");
                    charCount += member.Identifier.Length + 2;
                }
                prettyPrintStack.Pop();

                PrettyTypeWriteNewLine(sb);
            }
            else
            {
                sb.Append(' ');
            }
            sb.Append('}');
        }

        private static void PrettyTypeStruct(StringBuilder sb, ResourceContext context)
        {
            // A struct already being printed further up prints as "...", which ends
            // self-reference.
            if (prettyPrintStack.Contains(context))
            {
                sb.Append("...");
            }
            else
            {
                // The field limit comes from settings. The project's global context always uses 0,
                // and a negative limit shows every field.
                int limit = FeatherModule.Instance.Settings.MaxStructFieldCount;
                if (context == FeatherModule.Instance.Project.Global) { limit = 0; }
                Dictionary<string, GmlVariable>.ValueCollection fields = context.Meta.InstanceVariables.Values;
                int max = fields.Count;
                if (limit < 0) { limit = max; }
                
                sb.Append("Struct {");
                if (max > 0)
                {
                    bool singleLine = false;
                    prettyPrintStack.Push(context);
                    int i = 0;
                    foreach (GmlVariable field in fields)
                    {
                        if (i >= limit)
                        {
                            if (i == 0) { singleLine = true; }
                            if (singleLine) { sb.Append(' '); }
                            else { PrettyTypeWriteNewLine(sb); }
                            sb.Append("/* ");
                            sb.Append(max - limit);
                            sb.Append(" field(s) omitted */");
                            break;
                        }
                        
                        PrettyTypeWriteNewLine(sb);
                        sb.Append(field.Identifier);
                        sb.Append(": ");
                        sb.Append(PrettyTypeName(field.Type));
                        sb.Append(',');
                        ++i;
                    }
                    prettyPrintStack.Pop();

                    if (singleLine) { sb.Append(' '); } else { PrettyTypeWriteNewLine(sb); }
                }
                else
                {
                    sb.Append(' ');
                }
                sb.Append('}');
            }
        }

        private static string PrettyTypeName(GmlType type, string name = null)
        {
            if (type is null) { return null; }
            
            StringBuilder sb = new StringBuilder(128);
            // A struct with no specifier but with a context is printed as an enum or struct
            // literal; a callable with the same shape is printed as a full function signature.
            if (type.Type == eGmlType.Struct && type.Specifier == null && type.Context != null)
            {
                if (type.Context.Type == ContextType.Enum)
                {
                    PrettyTypeEnum(sb, type.Context);
                }
                else
                {
                    PrettyTypeStruct(sb, type.Context);
                }
            }
            else if (type.Type == eGmlType.Callable && type.Specifier == null && type.Context != null)
            {
                // Don't use JSDoc return values unless there are optional parameters that may require
                // descriptions.
                ContextMetadata meta = type.Context.Meta;
                List<FunctionParameter> parameters = new List<FunctionParameter>(meta.Parameters.Count);
                GmlCompositeType returnType = meta.Documentation.ReturnType.Type;
                if (returnType is null || returnType.Count == 1)
                {
                    // Not defined - use internal representation
                    returnType = meta.ReturnType;
                }
                bool constructor = meta.IsConstructor;
                
                for (int i = 0; i < meta.Parameters.Count; ++i)
                {
                    ContextMetadata.NamedParameter param = meta.Parameters[i];
                    // Documented parameters use the display name and the JSDoc optional flag,
                    // default and description, but keep the type from the code.
                    if (i < meta.Documentation.Parameters.Count)
                    {
                        JsDocType docParam = meta.Documentation.Parameters[i];
                        parameters.Add(new FunctionParameter(
                            param.DisplayName, param.Type,
                            param.IsOptional || docParam.IsOptional,
                            docParam.Default, docParam.Description
                        ));
                    }
                    else
                    {
                        parameters.Add(new FunctionParameter(
                            param.Name, param.Type,
                            param.IsOptional, null, null
                        ));
                    }
                }
                
                // name defaults to null, so such a signature starts with "Function(" rather than
                // "function name(".
                PrettyTypeFunction(sb, name, parameters, returnType, constructor);
            }
            else
            {
                // Any other type is appended through its ToString text.
                sb.Append(type);
            }
            
            return sb.ToString();
        }

        #endregion
    }
}
