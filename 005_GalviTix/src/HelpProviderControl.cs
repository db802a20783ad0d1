using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;

namespace GalviTix
{
    /// <summary>
    /// File path editor
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class OpenFileDialogEditorConfig : UITypeEditor
    {
        /// <summary>
        /// OpenFileDialog editor for Config Files
        /// </summary>
        public OpenFileDialogEditorConfig()
            : base()
        {
        }

        /// <summary>
        ///   Override function to get the edit style.
        /// </summary>
        /// <returns>Modal</returns>        
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Override function to load the file dialog control to edit the value
        /// </summary>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                // Only files with the .config extension are offered to the designer user.
                dialog.Filter = "Config (*.config) |*.config";

                //pre-populate the folder
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    // An existing value that the dialog rejects as a file name is ignored, and the
                    // dialog opens without a preselection.
                    try
                    {
                        dialog.FileName = value.ToString();                        
                    }
                    catch
                    {
                        //failed setting
                    }
                }
                
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return dialog.FileName;
                }
            }

            // A cancelled dialog returns the previous value, so cancelling keeps the property.
            return value;
        }
               
    }

    /// <summary>
    /// File path editor
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class OpenDirectoryDialogEditor : UITypeEditor
    {
        /// <summary>
        /// OpenFileDialog editor for Form Directory
        /// </summary>
        public OpenDirectoryDialogEditor()
            : base()
        {
        }

        /// <summary>
        ///   Override function to get the edit style.
        /// </summary>
        /// <returns>Modal</returns>        
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Override function to load the file dialog control to edit the value
        /// </summary>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {

                //pre-populate the folder
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    try
                    {
                        // A path that cannot be set as the initial selection is ignored, and the
                        // browser opens at its default location.
                        dialog.SelectedPath = value.ToString();
                    }
                    catch
                    {
                        //failed setting
                    }
                }
                
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
            }

            // Cancelling returns the previous value, so the folder property is kept.
            return value;
        }
               
    }

    /// <summary>
    /// Placed once in a window's logical tree, this control serves F1 help for every element in
    /// that window that has a ControlID, and it binds Alt+F1 for screenshot and documentation
    /// generation.
    /// </summary>
    public class HelpProviderControl : Control 
    {
        public static readonly DependencyProperty UseFormPageDescription;

        public static readonly DependencyProperty dpHelpNavigator;

        public static readonly DependencyProperty UseZendatiaAddInHelpFile;

        public static readonly DependencyProperty HelpKeyword;

        public static readonly DependencyProperty ShowHelp;

        public static readonly DependencyProperty HelpStringProperty;

        public static readonly DependencyProperty ControlIDProperty;

        private string mZendatiaAddInWindowPath;

        /// <summary>
        /// Path to the configuration file for tab control names
        /// </summary>
        private string mConfigCustomTabControlFilePath;

        public Window MyWindow { get; set; }

        /// <summary>
        /// Path to the config file containing additional custom tab controls to create images for
        /// </summary>
        [Editor(typeof(OpenFileDialogEditorConfig), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue("")]
        [Description("Path to the config file containing additional custom tab controls to create images for.")]
        public string CustomTabControlConfigFile
        {
            get
            {
                return mConfigCustomTabControlFilePath;
            }
            set
            {
                mConfigCustomTabControlFilePath = value;
            }
        }
        
        /// <summary>
        /// Create images for tab control pages
        /// </summary>
        [DefaultValue(true)]
        [Description("Set to true GuiDoc creates images for tab control pages.")]
        public bool CreateTabImages
        {
            get
            {
                return mbCreateTabImages;
            }
            set
            {
                mbCreateTabImages = value;
            }
        }
                
        /// <summary>
        /// Path to the help file
        /// </summary>
        [DefaultValue("")]
        [Description("Path to the help file")]
        public string HelpNamespace
        {
            get
            {
                return _helpNamespace;
            }
            set
            {
                _helpNamespace = value;
            }
        }

        private bool mbCreateTabImages = true;

        private string _helpNamespace;

        private HelpScreenShotCommand _hssc;

        public static System.Windows.Forms.HelpNavigator GetHelpNavigator(DependencyObject obj)
        {
            return (System.Windows.Forms.HelpNavigator)obj.GetValue(dpHelpNavigator);
        }

        public static void SetHelpNavigator(DependencyObject obj, System.Windows.Forms.HelpNavigator value)
        {
            obj.SetValue(dpHelpNavigator, value);
        }

        public static bool GetUseFormPageDescription(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseFormPageDescription);
        }

        public static void SetUseFormPageDescription(DependencyObject obj, bool value)
        {
            obj.SetValue(UseFormPageDescription, value);
        }

        public static bool GetShowHelp(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowHelp);
        }

        public static void SetShowHelp(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowHelp, value);
        }

        public static string GetHelpKeyword(DependencyObject obj)
        {
            return (string)obj.GetValue(HelpKeyword);
        }

        public static void SetHelpKeyword(DependencyObject obj, string value)
        {
            obj.SetValue(HelpKeyword, value);
        }

        public static bool GetUseZendatiaAddInHelpFile(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseZendatiaAddInHelpFile);
        }

        public static void SetUseZendatiaAddInHelpFile(DependencyObject obj, bool value)
        {
            obj.SetValue(UseZendatiaAddInHelpFile, value);
        }

        public static string GetHelpString(DependencyObject obj)
        {
            return (string)obj.GetValue(HelpStringProperty);
        }

        public static void SetHelpString(DependencyObject obj, string value)
        {
            obj.SetValue(HelpStringProperty, value);
        }


        public static void SetControlID(DependencyObject obj, string strName)
        {
            obj.SetValue(ControlIDProperty, strName);
        }
        
        public static string GetControlID(DependencyObject obj)
        {
            return (String)obj.GetValue(ControlIDProperty);
        }

        public string ZendatiaAddInFormDirectory
        {
            get { return mZendatiaAddInWindowPath; }
            set { mZendatiaAddInWindowPath = value; }
        }
        
        /// <summary>
        /// All of these are attached properties, so any element can carry them.
        /// UseZendatiaAddInHelpFile defaults to true, which means help pages are built from IDs
        /// unless an element switches this off. UseFormPageDescription defaults to true and
        /// HelpNavigator to AssociateIndex, the fallbacks that the help handlers name.
        /// </summary>
        static HelpProviderControl()
        {
            UseFormPageDescription = DependencyProperty.RegisterAttached("UseFormPageDescription", typeof(bool), typeof(HelpProviderControl), new PropertyMetadata(true));
            dpHelpNavigator = DependencyProperty.RegisterAttached("HelpNavigator", typeof(System.Windows.Forms.HelpNavigator), typeof(HelpProviderControl), new PropertyMetadata(System.Windows.Forms.HelpNavigator.AssociateIndex));
            UseZendatiaAddInHelpFile = DependencyProperty.RegisterAttached("UseZendatiaAddInHelpFile", typeof(bool), typeof(HelpProviderControl), new PropertyMetadata(true));
            HelpKeyword = DependencyProperty.RegisterAttached("HelpKeyword", typeof(string), typeof(HelpProviderControl), null);
            ShowHelp = DependencyProperty.RegisterAttached("ShowHelp", typeof(bool), typeof(HelpProviderControl), null);
            HelpStringProperty = DependencyProperty.RegisterAttached("HelpString", typeof(string), typeof(HelpProviderControl), null);
            ControlIDProperty = DependencyProperty.RegisterAttached("ControlID", typeof(string), typeof(HelpProviderControl), null);
        }

        private static bool mbHelpBindingRegistered;

        public HelpProviderControl()
        {
            // This registers a class binding for all FrameworkElements, once, when the first
            // instance of this control is constructed.
            if (!mbHelpBindingRegistered)
            {
                CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                    new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
                mbHelpBindingRegistered = true;
            }
        }
        
        /// <summary>
        /// Help runs only for elements whose ControlID is set. Elements without one leave
        /// CanExecute false, so the command passes on to the next element up the tree that has an
        /// ID.
        /// </summary>
        private static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FrameworkElement ctrl = sender as FrameworkElement;

            //check for control id in the help.
            if (GetControlID(ctrl) != null)
                e.CanExecute = true;
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // An element that is not inside a Window has no help provider, so no help is shown.
            Window win = Window.GetWindow((FrameworkElement)sender);

            HelpProviderControl ctrlHelpProvider = FindWindowsHelpProviderControl(win);

            if (ctrlHelpProvider != null)
            {
                // A missing ID becomes an empty string, so the page name is still built, for
                // example "/html/.htm".
                string strFormPath = (string)win.GetValue(ControlIDProperty) ?? "";
                string strID = (string)((FrameworkElement)sender).GetValue(ControlIDProperty) ?? "";
                // GetValue returns the property default rather than null, and the defaults
                // registered in the static constructor are these same fallbacks.
                bool bFormPageDescription = (bool)(((FrameworkElement)sender).GetValue(UseFormPageDescription) ?? true);
                bool bUseZendatiaAddInHelpFile = (bool)(((FrameworkElement)sender).GetValue(UseZendatiaAddInHelpFile) ?? true);
                System.Windows.Forms.HelpNavigator helpNav = (System.Windows.Forms.HelpNavigator)(((FrameworkElement)sender).GetValue(dpHelpNavigator)
                                                             ?? System.Windows.Forms.HelpNavigator.AssociateIndex);
                string helpKey = (string)((FrameworkElement)sender).GetValue(HelpKeyword) ?? "";

                // With the add-in help file, the page is built from IDs. Take window ID "Main" and
                // control ID "Ok". With page descriptions, F1 opens "/html/Main.htm#Ok", an anchor
                // on the window's page. Without them, it opens "/html/Main.Ok.htm", a page of its
                // own. For the window itself it opens "/html/Main.htm".
                if (bUseZendatiaAddInHelpFile)
                {
                    if (!(sender is System.Windows.Window))
                    {
                        if (bFormPageDescription)
                        {
                            System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, System.Windows.Forms.HelpNavigator.Topic, "/html/" + strFormPath + ".htm#" + strID);
                        }
                        else
                        {
                            System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, System.Windows.Forms.HelpNavigator.Topic, "/html/" + strFormPath + "." + strID + ".htm");
                        }
                    }
                    else
                    {
                        System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, System.Windows.Forms.HelpNavigator.Topic, "/html/" + strFormPath + ".htm");
                    }
                }
                else
                {
                    // Without the add-in help file, the element's own navigator and keyword are
                    // passed straight to the help system.
                    System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, helpNav, helpKey);
                }
            }
    
        }

        /// <summary>
        /// This is the same page choice as the F1 handler, but it is called directly. Like that
        /// handler, it shows nothing for an element outside a window or in a window with no help
        /// provider.
        /// </summary>
        public void ShowZendatiaHelp(FrameworkElement ctrl)
        {
            Window win = Window.GetWindow((FrameworkElement)ctrl);

            HelpProviderControl ctrlHelpProvider = FindWindowsHelpProviderControl(win);
            if (ctrlHelpProvider == null)
                return;

            string strFormPath = (string)win.GetValue(ControlIDProperty) ?? "";
            string strID = (string)((FrameworkElement)ctrl).GetValue(ControlIDProperty) ?? "";
            bool bFormPageDescription = (bool)(((FrameworkElement)ctrl).GetValue(UseFormPageDescription) ?? true);
            bool bUseZendatiaAddInHelpFile = (bool)(((FrameworkElement)ctrl).GetValue(UseZendatiaAddInHelpFile) ?? true);
            System.Windows.Forms.HelpNavigator helpNav = (System.Windows.Forms.HelpNavigator)(((FrameworkElement)ctrl).GetValue(dpHelpNavigator)
                                                         ?? System.Windows.Forms.HelpNavigator.AssociateIndex);
            string helpKey = (string)((FrameworkElement)ctrl).GetValue(HelpKeyword) ?? "";


            if (bUseZendatiaAddInHelpFile)
            {
                if (!(ctrl is System.Windows.Window))
                {
                    if (bFormPageDescription)
                    {
                        System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, System.Windows.Forms.HelpNavigator.Topic, "/html/" + strFormPath + ".htm#" + strID);
                    }
                    else
                    {
                        System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, System.Windows.Forms.HelpNavigator.Topic, "/html/" + strFormPath + "." + strID + ".htm");
                    }
                }
                else
                {
                    System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, System.Windows.Forms.HelpNavigator.Topic, "/html/" + strFormPath + ".htm");
                }
            }
            else
            {
                System.Windows.Forms.Help.ShowHelp(null, ctrlHelpProvider.HelpNamespace, helpNav, helpKey);
            }

        }

        /// <summary>
        /// The logical tree is searched depth first and the first HelpProviderControl found is
        /// returned. If a window has several, the earliest in tree order wins, and null is returned
        /// if there are none, or no window.
        /// </summary>
        private static HelpProviderControl FindWindowsHelpProviderControl(FrameworkElement feIn)
        {
            HelpProviderControl ctrlHelpProvider = null;
            if (feIn == null)
                return null;
            foreach (var child in LogicalTreeHelper.GetChildren(feIn))
            {
                if (child is FrameworkElement)
                {
                    if (child is HelpProviderControl)
                    {
                        ctrlHelpProvider = (HelpProviderControl)child;
                        break;
                    }
                    else if (LogicalTreeHelper.GetChildren((FrameworkElement)child) != null)
                    {
                        ctrlHelpProvider = FindWindowsHelpProviderControl((FrameworkElement)child);
                        if (ctrlHelpProvider != null)
                            break;
                    }
                }
            }

            return ctrlHelpProvider;
        }

        /// <summary>
        /// The first render pass inside a window creates the command and adds the Alt+F1 binding
        /// to the window. Later passes keep that command and add no further binding.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var win = Window.GetWindow(this);

            if (win != null && _hssc == null)
            {
                HelpScreenShotCommand hssc = new HelpScreenShotCommand(
                    win,
                    this.ZendatiaAddInFormDirectory,
                    this);

                _hssc = hssc;
                // Alt+F1 is bound on the window, so it works wherever focus is inside that window.
                win.InputBindings.Add(new KeyBinding(hssc, new KeyGesture(Key.F1, ModifierKeys.Alt)));
            }
        }

        /// <summary>
        /// This does nothing until the control has been rendered inside a window, because _hssc is
        /// set only during rendering.
        /// </summary>
        public void GenerateDocumentData(Window WinIn)
        {
            if (_hssc != null)
                _hssc.GenerateDocumentData(WinIn);

        }
    }
}
