/*
 * Captures screenshots of a WPF window and of each page of its pageable controls, and writes them,
 * with the positions of controls, into a folder for that window as image files plus one XML file.
 * The constructor derives the output folder from the window path, builds three DataTables inside
 * one DataSet and loads the table of pageable control types; Execute then calls
 * GenerateDocumentData. That method saves the window as a bitmap and walks the logical tree to
 * record controls that have a ControlIDProperty value. GetTabBitmaps then selects each page not
 * yet shown, renders it to a PNG and records it the same way. At the end controls are numbered by
 * depth, then Y, then X, and the DataSet is written as XML.
 */
namespace GalviTix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Point = System.Windows.Point;
    
    /// <summary>
    /// This class provides the logic for capturing all the images used to generate the help document pages.
    /// </summary>
    internal class HelpScreenShotCommand : ICommand
    {

        /// <summary>
        /// Value of ControlIDProperty on the captured window, set by GenerateDocumentData and used
        /// as both the folder name and the base file name. GetTabBitmaps reads it again to build
        /// PNG paths, so it only holds a usable value once a run has started.
        /// </summary>
        string mstrFormFullName;

        /// <summary>
        /// The window whose screen position is copied and the ancestor for the TransformToAncestor
        /// calls, so recorded offsets are relative to this window. Execute passes this same window
        /// to GenerateDocumentData.
        /// </summary>
        Window mWindow;
        /// <summary>
        /// Supplies the CreateTabImages switch and the path of the custom pageable-control XML that
        /// ReadConfigFile reads.
        /// </summary>
        HelpProviderControl mHPC;
        /// <summary>
        /// Folder part of WindowPath, including its trailing backslash; the window id is appended
        /// to it directly.
        /// </summary>
        private string  mGuiDocFormPath;

        /// <summary>
        /// This stores the captured images and their offsets.
        /// </summary>
        private DataTable mdtControlImagePath = new DataTable();
        /// <summary>
        /// This stores the actual controls and their positions
        /// </summary>
        private DataTable mdtControlNumericPosition = new DataTable();
        /// <summary>
        /// This stores the visible controls in ach image.
        /// </summary>
        private DataTable mdtControlVisibleItems = new DataTable();
        /// <summary>
        /// This keeps track of all the controls we have numbered and reported position of in the
        /// mdtControlNumericPosition table.
        /// </summary>
        private List<string> mlstControlNamesInTable = new List<string>();

        /// <summary>
        /// Maps a control's full type name to how its pages are reached: the collection property
        /// that holds the pages, a method or property that selects one, and a bool property on a
        /// page that tells whether it is selected. GetTabBitmaps and MarkVisibleControls both look
        /// types up here, and a type that is not listed is treated as an ordinary container. The
        /// map stays empty when CreateTabImages is false.
        /// </summary>
        private Dictionary<string,TabControlData> mdicTabControls = new Dictionary<string,TabControlData>();
        
        /// <summary>
        /// The ControlData table from the custom config file. Each row needs Collection and
        /// ParentControl values; the selection columns are optional.
        /// </summary>
        private DataTable PagingControlConfigInfo { get; set; }

        private Hashtable IncludeExtenderHashUseGuidoc = new Hashtable();
        private Hashtable IncludeExtenderHashUseFormPage = new Hashtable();

        /// <summary>
        /// A full path ending in a file name; only the part up to and including the last backslash
        /// is kept as GuiDocFormPath.
        /// </summary>
        internal string WindowPath { get; set; }


        internal HelpScreenShotCommand(Window win, string WindowPath, HelpProviderControl hpc)
        {
            this.mWindow = win;
            this.WindowPath = WindowPath;
            this.mHPC = hpc;
           
            // In the designer, or with an empty WindowPath, no folder is derived and
            // GuiDocFormPath stays null.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(win) && !string.IsNullOrEmpty(WindowPath))
            {
                // Example: Docs\Forms\Main.xml splits into Docs, Forms and Main.xml; the last
                // piece is 8 characters, so 19 - 8 = 11 characters remain, giving Docs\Forms\ with
                // its trailing backslash.
                string[] strSpl = WindowPath.Split('\\');
                GuiDocFormPath = WindowPath.Substring(
                    0, WindowPath.Length - strSpl[strSpl.Length - 1].Length);
            }
            
            // The tables must exist before any capture, because later code fills their rows by
            // column position. The config is read only here, so a changed config file takes effect
            // only in a new command instance.
            SetupDataTables();
            ReadConfigFile();
        }

        bool ICommand.CanExecute(object parameter)
        {
            // The command is always enabled, and since this answer never changes, the event below
            // has no need to store handlers.
            return true;
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// This is the DataSet that will be used to create the XML
        /// file containing all the images, control positions and logical map names used by the documentation engine.
        /// </summary>
        private DataSet mds = new DataSet();
        /// <summary>
        /// This is the method that handles the menu click.
        /// </summary>
        /// <param name="parameter"></param>
        void ICommand.Execute(object parameter)
        {
            // The command parameter is ignored; capture always uses the window given to the
            // constructor.
            GenerateDocumentData(mWindow);
        }

        /// <summary>
        /// Being settable, it can be assigned after construction, for example when the constructor
        /// left it null.
        /// </summary>
        public string GuiDocFormPath
        {
            get
            {
                return mGuiDocFormPath;
            }
            set
            {
                mGuiDocFormPath = value;
            }
        }

        /// <summary>
        /// Rebuilds mdicTabControls from the custom config file, then adds a default entry for the
        /// WPF TabControl (Items, SelectedItem, IsSelected) unless the file already defined that
        /// type. Nothing is loaded when CreateTabImages is false. Any exception, such as a repeated
        /// ParentControl value that makes Add throw, is logged, and entries added before it are
        /// kept.
        /// </summary>
        private void ReadConfigFile()
        {
            try
            {
                DataSet dsConfigInfo = new DataSet();
                mdicTabControls.Clear();

                if (mHPC.CreateTabImages)
                {
                    if (File.Exists(mHPC.CustomTabControlConfigFile))
                    {
                        dsConfigInfo.ReadXml(mHPC.CustomTabControlConfigFile);

                        if (dsConfigInfo.Tables.Contains("ControlData"))
                        {
                            PagingControlConfigInfo = dsConfigInfo.Tables["ControlData"];
                            foreach (DataRow drCurrent in PagingControlConfigInfo.Rows)
                            {

                                TabControlData tcd = new TabControlData();
                                tcd.CollectionName = drCurrent["Collection"].ToString();
                                // A missing optional column leaves that struct field null, and
                                // GetTabBitmaps skips a selection step whose name is null or
                                // empty.
                                if (PagingControlConfigInfo.Columns.Contains("SelectionMethod")) tcd.SelectTabMethod = drCurrent["SelectionMethod"].ToString();
                                if (PagingControlConfigInfo.Columns.Contains("SelectionProperty")) tcd.SelectTabProperty = drCurrent["SelectionProperty"].ToString();
                                if (PagingControlConfigInfo.Columns.Contains("CurrentlySelectedTabBool")) tcd.SelectCurrentlySelectedTabBool = drCurrent["CurrentlySelectedTabBool"].ToString();
                                mdicTabControls.Add(drCurrent["ParentControl"].ToString(), tcd);
                            }
                        }
                    }
                    TabControlData tcdDefault = new TabControlData();
                    tcdDefault.CollectionName = "Items";
                    tcdDefault.SelectTabProperty = "SelectedItem";
                    tcdDefault.SelectCurrentlySelectedTabBool = "IsSelected";
                    // An entry for TabControl read from the file takes precedence over this
                    // default.
                    if (!mdicTabControls.ContainsKey("System.Windows.Controls.TabControl"))
                        mdicTabControls.Add(@"System.Windows.Controls.TabControl", tcdDefault);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "ReadConfigFile");
            }
        }
        /// <summary>
        /// This method sets up the datatables that will be used to write both the 
        /// control image XML file and the control positioning XML files
        /// Be very very careful if you decide to mess with these, because the
        /// processing engine must match with the structure of these datatables.
        /// </summary>
        private void SetupDataTables()
        {
            // Rows are later added as object arrays by position (nine, six and three values), so
            // the columns declared here must keep their order. Moving a column means changing
            // AddControlNumberPositionArrray, AddControlImageInfo or MarkVisibleControls to match.
            mds.Tables.Add(this.mdtControlNumericPosition);
            mds.Tables.Add(this.mdtControlImagePath);
            mds.Tables.Add(this.mdtControlVisibleItems);

            mdtControlImagePath.Columns.Add("ControlImageKey", typeof(Guid));
            mdtControlImagePath.Columns.Add("ImagePath", typeof(string));
            mdtControlImagePath.Columns.Add("ImageContentOffsetX", typeof(int));
            mdtControlImagePath.Columns.Add("ImageContentOffsetY", typeof(int));
            mdtControlImagePath.Columns.Add("ImageDescription", typeof(string));
            mdtControlImagePath.Columns.Add("ControlName", typeof(string));

            // Y is declared before X, and AddControlNumberPositionArrray fills the array in the
            // same order.
            mdtControlNumericPosition.Columns.Add("ControlPositionY", typeof(int));
            mdtControlNumericPosition.Columns.Add("ControlPositionX", typeof(int));
            mdtControlNumericPosition.Columns.Add("ControlWidth", typeof(int));
            mdtControlNumericPosition.Columns.Add("ControlHeight", typeof(int));
            mdtControlNumericPosition.Columns.Add("ControlName", typeof(string));
            mdtControlNumericPosition.Columns.Add("ControlParentName", typeof(string));
            // ControlNumber is stored as 0 when a row is added; SortControlPositionDT assigns the
            // real number at the end of a run.
            mdtControlNumericPosition.Columns.Add("ControlNumber", typeof(int));
            mdtControlNumericPosition.Columns.Add("Depth", typeof(int));
            mdtControlNumericPosition.Columns.Add("ControlImageKey", typeof(Guid));

            mdtControlVisibleItems.Columns.Add("ControlImageKey", typeof(Guid));
            mdtControlVisibleItems.Columns.Add("RootControlName", typeof(string));
            mdtControlVisibleItems.Columns.Add("DisplayControlName", typeof(string));



        }
        /// <summary>
        /// This is the main method, it does all the heavy lifting of working with a form to capture
        /// all the images.  WinIn is the Window object from which we want to generate an XML
        /// image library and a control positions file.  
        /// </summary>
        /// <param name="WinIn"></param>
        public void GenerateDocumentData(Window WinIn)
        {

            try
            {
                // Capture only runs with a debugger attached; otherwise the method returns without
                // writing files or showing any message.
                if (Debugger.IsAttached)
                {
                // The list and the DataTables are reset so that a second run of the same command
                // numbers and captures every control again.
                mlstControlNamesInTable = new List<string>();
                // DataSet.Clear removes the rows of all three tables but keeps the columns added
                // by SetupDataTables.
                mds.Clear();

                // The window's id names both the output folder and its files. If GetValue returns
                // null, ToString throws and the catch below shows the error box.
                mstrFormFullName = WinIn.GetValue(HelpProviderControl.ControlIDProperty).ToString();


                // GuiDocFormPath already ends with a separator, so for example Docs\Forms\ plus
                // Main gives the folder Docs\Forms\Main.
                string mFormPagePath = GuiDocFormPath + mstrFormFullName;
                if (Directory.Exists(mFormPagePath))
                {
                    // Old .bmp files are deleted before the new window image is saved; PNG and XML
                    // files are replaced when a file of the same name is written.
                    foreach (string file in Directory.GetFiles(mFormPagePath, "*.bmp"))
                    {
                        File.Delete(file);
                    }
                }
                else
                {
                    Directory.CreateDirectory(mFormPagePath);
                }

                List<BitmapObjectNamePair> lstBitmapObjectName = new List<BitmapObjectNamePair>();
                BitmapObjectNamePair bonp = new BitmapObjectNamePair();
                // One key is created for the window image and is also passed to GetTabBitmaps, so
                // rows for page images and their controls are stored under this same key.
                Guid FormImageKey = Guid.NewGuid();

                //Actually capture the image of the form
                // The rendered size, since Width or Height is NaN when the window sizes to its
                // content or has no explicit size.
                int iWidth = (int)WinIn.ActualWidth;
                int iHeight = (int)WinIn.ActualHeight;
                
                using Bitmap bmWinIn = new Bitmap(iWidth, iHeight);
                using Graphics gr = Graphics.FromImage(bmWinIn);
                // Screen pixels are copied starting at mWindow's Left and Top for the window's
                // rendered size, so the window has to be visible on screen while this runs.
                gr.CopyFromScreen((int)mWindow.Left, (int)mWindow.Top, 0, 0, new System.Drawing.Size(iWidth, iHeight));
                
                // Saved as the window id plus .bmp inside the folder of the same name; the
                // ImageData row added next records that file name.
                bmWinIn.Save(mFormPagePath + "\\" + mstrFormFullName + ".bmp");
                //Add data info to the image data table.
                AddControlImageInfo(FormImageKey, mstrFormFullName + ".bmp", mdtControlImagePath, WinIn, mstrFormFullName);
                //Add the data info to the control position data table after capturing 
                //All the controls in the form being captured.
                FillControlPositionDT(WinIn, mdtControlNumericPosition, 1, mstrFormFullName, FormImageKey);
                bonp.ObjectName = mstrFormFullName;
                bonp.ControlBitmap = bmWinIn;
                bonp.Control = WinIn;
                bonp.PathDescription = mstrFormFullName;

               
                lstBitmapObjectName.Add(bonp);
                // Runs after the window's controls are recorded. It can only add controls that are
                // not yet numbered, such as those that had no PresentationSource during the first
                // walk.
                GetTabBitmaps(WinIn, lstBitmapObjectName, mstrFormFullName, FormImageKey);

                //Sort the control positions datatable in the correct help bubble assignment order
                //(Left to right, top to bottom for the most part.)
                SortControlPositionDT(mdtControlNumericPosition);
                //Save the data to disk so that it can be quickly accessed when users press F1
                mdtControlImagePath.TableName = "ImageData";
                // These table names become the element names of the rows in the written XML.
                mdtControlNumericPosition.TableName = "ControlData";
                mdtControlVisibleItems.TableName = "VisibleControls";
                // Written after the numbering step, as the window id plus .xml in the same folder
                // as the images.
                mds.WriteXml(mFormPagePath + "\\" + mstrFormFullName + ".xml");
                System.Windows.Forms.MessageBox.Show("Image capture successfull.", "Image Capture Success",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Helper methods log and swallow their own exceptions, so only failures in this
                // method's own steps reach this box.
                System.Windows.Forms.MessageBox.Show("Image could not be captured.  Error: " + ex.ToString(), "Image capture error.",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Adds one ImageData row for an image (key, file name, offset, description and fe's id),
        /// then has MarkVisibleControls list what is visible in it. If fe has no id, ToString
        /// throws before the row is added and the error is only logged.
        /// </summary>
        private void AddControlImageInfo(Guid ImageKey, string ImagePath, DataTable dtControlImage, 
            FrameworkElement fe, String Description)
        {

            try
            {
                object[] controlImageData = new object[6];
                Point ptLoc = new Point();
                Point screenPoint = fe.PointToScreen(new Point(0, 0));
                GeneralTransform gt = fe.TransformToAncestor(mWindow);
                Point topLeftFormInScreen = gt.Transform(new Point(0, 0));
                string strControlName = string.Empty;
                // Screen position of fe minus fe's position inside the window gives the window's
                // own screen origin. For example, with the window at (100, 50) and fe at (20, 30)
                // inside it, screenPoint is (120, 80) and the offset is (100, 50).
                ptLoc.X = screenPoint.X - topLeftFormInScreen.X;
                        ptLoc.Y = screenPoint.Y - topLeftFormInScreen.Y;
                        controlImageData[0] = ImageKey;
                        controlImageData[1] = ImagePath;
                        controlImageData[2] = ptLoc.X;
                        controlImageData[3] = ptLoc.Y;
                        controlImageData[4] = Description;
                        strControlName = fe.GetValue(HelpProviderControl.ControlIDProperty).ToString();
                        controlImageData[5] = strControlName;
                        dtControlImage.Rows.Add(controlImageData);
                        MarkVisibleControls(fe, strControlName, ImageKey.ToString());
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "AddControlImageInfo");
            }

        }


        /// <summary>
        /// Numbers the rows of the control position datatable that was created by the
        /// GenerateDocumentData() method by depth, then vertical, then horizontal position.
        /// </summary>
        /// <param name="dt">The datatable to be sorted.</param>
        private void SortControlPositionDT(DataTable dt)
        {
            // Example: rows with (Depth 1, Y 0, X 0), (Depth 2, Y 40, X 10) and (Depth 2, Y 10, X
            // 200) get the numbers 1, 3 and 2. Depth decides first, then the higher row on screen,
            // and X only breaks ties within a row.
            int CurrentControlNumber = 1;
            DataRow[] drCurrent = dt.Select("", "Depth asc,ControlPositionY asc,ControlPositionX asc");

            foreach (DataRow drCurrentRow in drCurrent)
            {
                drCurrentRow["ControlNumber"] = CurrentControlNumber;
                CurrentControlNumber++;
            }
        }

        /// <summary>
        /// Walks fe's logical children and adds a VisibleControls row (image key, root id, child
        /// id) for each visible FrameworkElement, then recurses into it. When fe is a configured
        /// pageable type, a child counts only if its selected-flag property is true, so only the
        /// shown page and its contents are listed. A child that is not Visible is skipped along
        /// with its whole subtree.
        /// </summary>
        private void MarkVisibleControls(FrameworkElement fe, string RootControlName, string ControlImageKey)
        {
            try
            {
                // One array is reused for every row. Rows.Add copies its values, so changing
                // element 2 later does not alter rows already added.
                object[] arCurrentRow = new object[3];
                arCurrentRow[0] = ControlImageKey;
                arCurrentRow[1] = RootControlName;
                foreach (object ob in LogicalTreeHelper.GetChildren(fe))
                {
                    if (ob is FrameworkElement)
                    {
                        FrameworkElement feCurrent = (FrameworkElement)ob;
                        if (feCurrent.Visibility == Visibility.Visible)
                        {
                            if (mdicTabControls.ContainsKey(fe.GetType().FullName))
                            {
                                TabControlData tcdControlInfo = mdicTabControls[fe.GetType().FullName];

                                // The selected flag is found by name, for example IsSelected for
                                // the default TabControl entry. A child without that property is
                                // skipped, and a value that is not a bool throws; the exception is
                                // logged and ends the walk at this level.
                                PropertyInfo piCurrent = feCurrent.GetType().GetProperty(tcdControlInfo.SelectCurrentlySelectedTabBool);
                                if (piCurrent != null)
                                {
                                    if ((bool)piCurrent.GetValue(feCurrent, null))
                                    {
                                        arCurrentRow[2] = feCurrent.GetValue(HelpProviderControl.ControlIDProperty);
                                        mdtControlVisibleItems.Rows.Add(arCurrentRow);
                                        if (LogicalTreeHelper.GetChildren(feCurrent) != null)
                                        {
                                            MarkVisibleControls(feCurrent, RootControlName, ControlImageKey);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                    // Children of ordinary containers are recorded whenever they
                                    // are visible, with no check for selection.
                                    arCurrentRow[2] = feCurrent.GetValue(HelpProviderControl.ControlIDProperty);
                                    mdtControlVisibleItems.Rows.Add(arCurrentRow);
                                    if (LogicalTreeHelper.GetChildren(feCurrent) != null)
                                    {
                                        MarkVisibleControls(feCurrent, RootControlName, ControlImageKey);

                                    }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "MarkVisibleControls");
            }
        }
        /// <summary>
        /// This method finds the first parent FrameworkElement object
        /// in the logical tree for the control.
        /// </summary>
        /// <param name="CurrentControl"></param>
        /// <returns></returns>
        private string FindFirstParentName(FrameworkElement CurrentControl)
        {
            // Climbs Parent links until an ancestor has a ControlID value and returns that value.
            // An element with no logical Parent continues through its TemplatedParent instead. Any
            // exception, for example from a parent that is not a FrameworkElement, is logged and
            // an empty string is returned.
            string strRet = null;      

            try
            {
                if (CurrentControl.Parent != null)
                {
                    if (CurrentControl.Parent.GetValue(HelpProviderControl.ControlIDProperty) != null)
                        strRet = CurrentControl.Parent.GetValue(HelpProviderControl.ControlIDProperty).ToString();
                    else
                        strRet = FindFirstParentName((FrameworkElement)CurrentControl.Parent);


                }
                else
                {
                    if (CurrentControl.TemplatedParent.GetValue(HelpProviderControl.ControlIDProperty) != null)
                        strRet = CurrentControl.TemplatedParent.GetValue(HelpProviderControl.ControlIDProperty).ToString();
                    else
                        strRet = FindFirstParentName((FrameworkElement)CurrentControl.TemplatedParent);
                }
                return strRet;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "FindFirstParentName");
                return string.Empty;
            }
        }
        /// <summary>
        /// Fills the control positioning datatable created by GenerateDocumentData(),
        /// adding a depth attribute that allows us to sort
        /// controls by place on screen as well as depth in Z-order
        /// 
        /// </summary>
        /// <param name="ControlToNumber">The control we are numbering.</param>
        private void FillControlPositionDT(FrameworkElement ControlToNumber, DataTable dtIn, 
            int Depth, string Parentform, Guid ImageKey)
        {

            // Records ControlToNumber and then every FrameworkElement below it in the logical
            // tree, giving each level Depth + 1; GenerateDocumentData starts with the window at
            // depth 1.
            string strControlParentName = string.Empty;
            string strControlName = string.Empty;

            try
            {

                if (ControlToNumber.Parent == null)
                {
                    
                    // The root element has no parent to name, so its row stores an empty
                    // ControlParentName.
                    strControlParentName = "";
                }
                else
                {
                    
                        strControlParentName = FindFirstParentName(ControlToNumber);
                    
                }
                if (ControlToNumber.GetValue(HelpProviderControl.ControlIDProperty) != null)
                {
                    strControlName = ControlToNumber.GetValue(HelpProviderControl.ControlIDProperty).ToString();
                }

                // Only elements that have an id and a PresentationSource get a row. Others are
                // skipped, but their children are still visited by the loop below.
                if (ControlToNumber.GetValue(HelpProviderControl.ControlIDProperty) != null)
                {
                    
                    PresentationSource ps = PresentationSource.FromVisual(ControlToNumber);
                    if (ps != null)
                    {
                        // A control's position is taken relative to the window that contains it.
                        // The window itself instead stores its Left and Top, which are its
                        // position on screen.
                        GeneralTransform gt = ControlToNumber.TransformToAncestor(Window.GetWindow(ControlToNumber));
                        Point ptLoc = gt.Transform(new Point(0, 0));

                        Point ptLocScreen = ControlToNumber.PointToScreen(new Point(0, 0));
                        Point ptLocForm = Window.GetWindow(ControlToNumber).PointToScreen(new Point(0, 0));
                        Point ptControlLoc = new Point();
                        if (ControlToNumber is Window)
                        {
                            ptControlLoc.X = ((Window)ControlToNumber).Left;
                            ptControlLoc.Y = ((Window)ControlToNumber).Top;
                        }
                        else
                        {
                            ptControlLoc.X = ptLoc.X;
                            ptControlLoc.Y = ptLoc.Y;
                        }

                        AddControlNumberPositionArrray(strControlName, strControlParentName, ControlToNumber, ptControlLoc, Depth, dtIn, ImageKey);
                    }

                }
                // Children are visited whether or not this element got a row, so controls nested
                // under elements without an id are still found.
                foreach (var temp in LogicalTreeHelper.GetChildren(ControlToNumber))
                {
                    if (temp is FrameworkElement) FillControlPositionDT((FrameworkElement)temp, dtIn, Depth + 1, Parentform, ImageKey);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "FillControlPositionDT");
            }

        }
        /// <summary>
        /// Adds a control number and a control position to the parameter dtControlNumericPosition
        /// </summary>
        /// <param name="ControlName"></param>
        /// <param name="ParentName"></param>
        /// <param name="fe"></param>
        /// <param name="ptControl"></param>
        /// <param name="Depth"></param>
        /// <param name="dtControlNumericPosition"></param>
        /// <param name="ImageKey"></param>
        private void AddControlNumberPositionArrray(string ControlName, string ParentName,
            FrameworkElement fe, Point ptControl, int Depth,
            DataTable dtControlNumericPosition, Guid ImageKey)
        {
            // mlstControlNamesInTable holds every id already written, so a control seen again, in
            // the tab pass or under another image, keeps its first row, position and image key.
            if (!mlstControlNamesInTable.Contains(ControlName))
            {

                object[] ControlInfoArray = new object[9];
                ControlInfoArray[0] = ptControl.Y;
                ControlInfoArray[1] = ptControl.X;
                // ActualWidth and ActualHeight are doubles; they are converted to the int columns
                // when the row is added.
                ControlInfoArray[2] = fe.ActualWidth;
                ControlInfoArray[3] = fe.ActualHeight;
                ControlInfoArray[4] = ControlName;
                ControlInfoArray[5] = ParentName;
                ControlInfoArray[6] = 0;
                ControlInfoArray[7] = Depth;
                ControlInfoArray[8] = ImageKey;

                dtControlNumericPosition.Rows.Add(ControlInfoArray);
                mlstControlNamesInTable.Add(ControlName);
            }
        }


        /// <summary>
        /// Searches the logical tree under feContainer for controls whose type is in
        /// mdicTabControls. It moves through the pages of each such control and selects each page
        /// not yet captured. After letting the UI update, it renders the window, crops the
        /// control's rectangle into a PNG named after the page id and records the image and its
        /// controls. It then looks inside each page for nested pageable controls, extending TabPath
        /// with a bar and the page id. Other elements are searched with TabPath unchanged.
        /// </summary>
        private void GetTabBitmaps(FrameworkElement feContainer, List<BitmapObjectNamePair> lBonp, string TabPath, Guid ImageKey)
        {
            try
            {
                foreach (object ob in LogicalTreeHelper.GetChildren(feContainer))
                {
                    if (ob is FrameworkElement)
                    {
                        FrameworkElement fe = (FrameworkElement)ob;

                        
                        //Determines if we are dealing with a supported
                        //tab control here.
                        if (mdicTabControls.ContainsKey(fe.GetType().FullName))
                        
                        {
                            TabControlData tcdControlInfo = mdicTabControls[fe.GetType().FullName];
                        
                            
                                PropertyInfo piCurrent = fe.GetType().GetProperty(tcdControlInfo.CollectionName);
                                if (piCurrent != null)
                                {
                                    object oCurrent = piCurrent.GetValue(fe, null);
                                    // The collection property has to return an ItemCollection. Any
                                    // other type makes this cast throw; the exception is logged
                                    // and ends the scan of this container's children.
                                    ItemCollection ic = (ItemCollection)oCurrent;
                                    // Before the first item, so that MoveCurrentToNext starts the
                                    // loop at the first page. A page already visible in the
                                    // enclosing image is skipped below.
                                    ic.MoveCurrentToPosition(-1);
                                    while (ic.MoveCurrentToNext())
                                    {
                                        FrameworkElement feCurrentTabItem = (FrameworkElement)ic.CurrentItem;

                                        Bitmap bmCurrent;
                                        BitmapObjectNamePair bonpCurrent;
                                        bmCurrent = new Bitmap((int)fe.ActualWidth, (int)fe.ActualHeight);
                                        bonpCurrent = new BitmapObjectNamePair();
                                        if (feCurrentTabItem.GetValue(HelpProviderControl.ControlIDProperty) != null)
                                        {
                                            bonpCurrent.ObjectName = feCurrentTabItem.GetValue(HelpProviderControl.ControlIDProperty).ToString();
                                            bonpCurrent.ControlBitmap = bmCurrent;
                                            bonpCurrent.Control = feCurrentTabItem;
                                            bonpCurrent.PathDescription = TabPath + "|" + feCurrentTabItem.GetValue(HelpProviderControl.ControlIDProperty).ToString();

                                            // Checks the whole VisibleControls table, so a page
                                            // counts as captured once any earlier image listed it,
                                            // including the page that was selected when the window
                                            // image was taken.
                                            if (!TabImageAlreadyCaptured(bonpCurrent.ObjectName))
                                            {
                                                MethodInfo miCurrent;
                                                // A configured method is looked up by name with one
                                                // parameter of the page's exact type and called with
                                                // the page. A configured property is then set to the
                                                // page. Either step, both or neither may run.
                                                if (!string.IsNullOrEmpty(tcdControlInfo.SelectTabMethod))
                                                {
                                                    miCurrent = fe.GetType().GetMethod(tcdControlInfo.SelectTabMethod,new Type[] {feCurrentTabItem.GetType() });
                                                    miCurrent.Invoke(fe,new object[]{feCurrentTabItem});
                                                }
                                                if (!string.IsNullOrEmpty(tcdControlInfo.SelectTabProperty))
                                                {
                                                    fe.GetType().GetProperty(tcdControlInfo.SelectTabProperty).SetValue(fe, feCurrentTabItem, null);
                                                }
                                                // Pumps pending messages so that the selection can
                                                // update the page before the control's size is read
                                                // and the window is rendered.
                                                System.Windows.Forms.Application.DoEvents();
                                                int ActualHeight = (int)fe.ActualHeight;
                                                int ActualWidth = (int)fe.ActualWidth;
                                                // The PNG is named after the page id and written
                                                // into the window's folder, and FileMode.Create
                                                // replaces any older file of that name.
                                                string strImageFile = feCurrentTabItem.GetValue(HelpProviderControl.ControlIDProperty).ToString() + ".png";
                                                using FileStream stream5 =
                                                    new FileStream(GuiDocFormPath + mstrFormFullName + @"\" 
                                                        + strImageFile, FileMode.Create);

                                                // The whole window is rendered at 96 DPI into a
                                                // 32-bit premultiplied bitmap, so its pixel size
                                                // matches mWindow's ActualWidth and ActualHeight.
                                                RenderTargetBitmap targetBitmap = new RenderTargetBitmap(
                                    (int)mWindow.ActualWidth, (int)mWindow.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
                                                targetBitmap.Render(mWindow);
                                                GeneralTransform gt = fe.TransformToAncestor(mWindow);
                                                Point ptLoc = gt.Transform(new Point(0, 0));

                                                // The crop is the pageable control's position and
                                                // size within the window. For example, a control at
                                                // (12.7, 40.2) that is 300.9 wide and 200 high
                                                // becomes x 12, y 40, 300 by 200, because each int
                                                // cast truncates.
                                                Int32Rect bri = new Int32Rect((int)ptLoc.X,
                                                    (int)ptLoc.Y, ActualWidth, ActualHeight);

                                                int width = targetBitmap.PixelWidth;
                                                int height = targetBitmap.PixelHeight;

                                                int stride = width * (targetBitmap.Format.BitsPerPixel + 7) / 8;
                                                // The buffer holds ActualHeight rows of stride bytes
                                                // each, and the same stride is used both to copy the
                                                // pixels out and to build the cropped image.
                                                byte[] pixels = new byte[ActualHeight * stride];
                                                targetBitmap.CopyPixels(bri, pixels,
                                                    stride, 0);


                                                // The cropped pixels keep the rendered format and 96
                                                // DPI and are encoded as a single PNG frame.
                                                BitmapSource frame =
                                                    BitmapSource.Create(ActualWidth, ActualHeight
                                                    , 96.0, 96.0, targetBitmap.Format, targetBitmap.Palette,
                                                    pixels, stride);
                                                BitmapEncoder encoder5 = new PngBitmapEncoder();
                                                encoder5.Frames.Add(BitmapFrame.Create(frame));
                                                encoder5.Save(stream5);

                                                stream5.Close();

                                                Debug.WriteLine(bonpCurrent.PathDescription);
                                                lBonp.Add(bonpCurrent);
                                                // The page image is recorded under the page's id
                                                // with its PathDescription as the description.
                                                // MarkVisibleControls then lists the page's visible
                                                // contents, which later TabImageAlreadyCaptured
                                                // checks see.
                                                AddControlImageInfo(ImageKey, 
                                                    strImageFile, 
                                                    mdtControlImagePath, feCurrentTabItem,
                                                    bonpCurrent.PathDescription);
                                                // The pageable control is walked again from depth 1,
                                                // so controls on the newly selected page that had no
                                                // PresentationSource before can now be numbered.
                                                // Controls already in mlstControlNamesInTable keep
                                                // their rows.
                                                FillControlPositionDT(fe, mdtControlNumericPosition, 1, mstrFormFullName, ImageKey);
                                            }
                                        }
                                        // Recurses even when the page has no id, using the
                                        // PathDescription built for this page, or else the
                                        // enclosing path.
                                        GetTabBitmaps(feCurrentTabItem, lBonp, bonpCurrent.PathDescription ?? TabPath, ImageKey);
                                        bmCurrent.Dispose();
                                    }
                                }

                        

                    }
                        else
                        {
                            // Ordinary elements are searched recursively with the same TabPath, so
                            // pageable controls nested inside panels are still found.
                            if (LogicalTreeHelper.GetChildren(fe) != null)
                            {
                                GetTabBitmaps(fe, lBonp, TabPath, ImageKey);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex, "GetTabBitmaps");
            }
        }
        /// <summary>
        /// Returns true if any VisibleControls row has a DisplayControlName equal to the given id.
        /// It scans every row without stopping at the first match, and an empty table gives false.
        /// </summary>
        private bool TabImageAlreadyCaptured(string TabControlName)
        {
            bool bRetval = false;
            foreach (DataRow dr in mdtControlVisibleItems.Rows)
            {
                if (TabControlName == dr["DisplayControlName"].ToString())
                    bRetval = true;

            }
    
            return bRetval;
        }

        /// <summary>
        /// Holds the member names used to reach and select the pages of one control type. A null or
        /// empty SelectTabMethod or SelectTabProperty skips that step. Because this is a struct,
        /// the copy taken from mdicTabControls cannot change the stored entry.
        /// </summary>
        struct TabControlData
        {
            public string SelectTabMethod;
            public string SelectTabProperty;
            public string SelectCurrentlySelectedTabBool;
            public string CollectionName;
        }
    }
}
