/*
 * Hosts a live monitor plot window: a PlotMonitor drawing surface with a horizontal scroll bar
 * under it, a channel grid to its right bound to a list of MonPlotGui rows, and a bottom strip of
 * Pause, Play, Stop and AutoScale buttons plus a time-scale chooser. Text lines arrive one at a
 * time through displayMonitorData, or from a CSV import, and are stored by plotMonitor.
 * UpdateCursorDisplay then copies each channel's values at the two plot cursors back into the grid
 * rows by index. Grid row i, list entry i and plot channel i describe the same trace. The Get/Load
 * method pairs expose scale, splitter, width, colour and limit settings for saving and restoring.
 * A user close only hides the form.
 */
namespace ZendaTia
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;

    public class FormMonPlot : Form
    {
        private IContainer components;

        private MenuStrip menuStrip3;
        private ToolStripMenuItem FileMenuItem;
            private ToolStripMenuItem ImportMenuItem;
            private ToolStripMenuItem ExportMenuItem;
            private ToolStripMenuItem ExitMenuItem;
        /// <summary>
        /// The three split containers nest. ButtonSplit holds the button strip in its lower panel
        /// and GridSplit in its upper panel. GridSplit puts ScrollSplit on the left and the grid on
        /// the right. ScrollSplit stacks the plot above the scroll bar.
        /// </summary>
        public SplitContainer GridSplit;
        public SplitContainer ButtonSplit;
        public SplitContainer ScrollSplit;

        public Button PauseButton;
        public Button PlayButton;
        public Button StopButton;
        public Button AutoScaleButton;
        private Label HorzScaleLabel;
        private Label TimeDeltaLabel;
        private Label TimeDataLabel;
        private ComboBox HorzComboBox;
        public ScrollBar HorzScrollBar;
        public DataGridView MonPlotGrid;
        /// <summary>
        /// Data source of MonPlotGrid. Its length is set only by UpdateTraceNames, and its entries
        /// are matched to plot channels by position.
        /// </summary>
        public BindingList<MonPlotGui> MonPlotList;
        public PlotMonitor plotMonitor;
        public System.Drawing.Font TextFont;

        /// <summary>
        /// Owning form. It supplies the grid font and the import/export file handling, and it is
        /// handed to PlotMonitor.
        /// </summary>
        private ProductForm ParentProduct = null;

        private ContextMenu PopUpMenu;
            private MenuItem PopUpItemOne;
            private MenuItem PopUpItemTwo;
        /// <summary>
        /// Row under the last right-click. The pop-up menu handlers get no row of their own, so
        /// both of them read it later.
        /// </summary>
        private int MenuRowIndex;

        /// <summary>
        /// The order of the calls matters. TextFont must exist before the button and grid set-up
        /// reads it. InitSplitPanels must run first because the other set-up methods add controls
        /// into its panels. The menu strip is added after the fill-docked ButtonSplit, so it takes
        /// the top edge and ButtonSplit fills what is left.
        /// </summary>
        public FormMonPlot( ProductForm MyProduct )
        {
            ParentProduct = MyProduct;
            if( ParentProduct != null )
            {
                Owner = ParentProduct;
            }

            // Shared 10-point font for labels, buttons and the combo box. The grid starts with it
            // but is switched to the owner's sized font in InitGridPanel.
            TextFont = new System.Drawing.Font( "Microsoft Sans Serif", 10, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            InitSplitPanels();
            InitButtonPanel();
            InitGridPanel();
            InitGridMenu();
            InitPlotPanel();
            InitMonPlotMenu();

            AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            MaximizeBox = true;
            MinimizeBox = true;
            Name = "FormMonPlot";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Monitor Plot";
            // The form starts hidden. OnClosing also hides it rather than disposing it, so one
            // instance is reused.
            Visible = false;
        }

        /// <summary>
        /// Builds the File menu with Import, Export and Exit. Exit goes through Close, which
        /// OnClosing turns into a hide.
        /// </summary>
        private void InitMonPlotMenu()
        {
            menuStrip3 = new MenuStrip();
            FileMenuItem = new ToolStripMenuItem();

            Controls.Add( menuStrip3 );
            // Marks this strip as the form's main menu so menu keyboard handling (the &
            // accelerators) works through it.
            MainMenuStrip = menuStrip3;

            menuStrip3.Items.AddRange(
                new ToolStripItem[] { FileMenuItem} );
            menuStrip3.Location = new System.Drawing.Point( 0, 0 );
            menuStrip3.Name = "menuStrip3";
            menuStrip3.Size = new System.Drawing.Size( 2000, 24 );
            menuStrip3.TabIndex = 0;
            menuStrip3.Text = "menuStrip3";

                ImportMenuItem = new ToolStripMenuItem();
                ExportMenuItem = new ToolStripMenuItem();
                ExitMenuItem = new ToolStripMenuItem();

            FileMenuItem.DropDownItems.AddRange(
                new ToolStripItem[] { ImportMenuItem, ExportMenuItem, ExitMenuItem } );
            FileMenuItem.Name = "FileMenuItem";
            FileMenuItem.Size = new System.Drawing.Size( 35, 20 );
            FileMenuItem.Text = "&File";

                ImportMenuItem.Name = "ImportMenuItem";
                ImportMenuItem.Size = new System.Drawing.Size( 125, 22 );
                ImportMenuItem.Text = "&Import...";
                ImportMenuItem.Click += new System.EventHandler( this.ImportMenuItem_Click );

                ExportMenuItem.Name = "ExportMenuItem";
                ExportMenuItem.Size = new System.Drawing.Size( 125, 22 );
                ExportMenuItem.Text = "Ex&port...";
                ExportMenuItem.Click += new System.EventHandler( this.ExportMenuItem_Click );

                ExitMenuItem.Name = "ExitMenuItem";
                ExitMenuItem.Size = new System.Drawing.Size( 125, 22 );
                ExitMenuItem.Text = "E&xit";
                ExitMenuItem.ToolTipText = "Exit Monitor Plot Window.";
                ExitMenuItem.Click += new System.EventHandler( this.ExitMenuItem_Click );

        }


        private void InitSplitPanels()
        {
            // Outer split. The button strip in Panel2 is the fixed panel and the splitter is
            // locked, so resizing the window changes only the plot-and-grid area above it.
            ButtonSplit = new SplitContainer();
            Controls.Add( ButtonSplit );
            ButtonSplit.Location = new System.Drawing.Point( 0, 0 );
            ButtonSplit.Size = new System.Drawing.Size( 768, 576 );
            ButtonSplit.Dock = DockStyle.Fill;
            ButtonSplit.Orientation = Orientation.Horizontal;
            ButtonSplit.SplitterDistance = 200;
            ButtonSplit.FixedPanel = FixedPanel.Panel2;
            ButtonSplit.SplitterWidth = 1;
            ButtonSplit.BorderStyle = BorderStyle.Fixed3D;
            ButtonSplit.IsSplitterFixed = true;
            ButtonSplit.Name = "ButtonSplit";

            GridSplit = new SplitContainer();
            ButtonSplit.Panel1.Controls.Add( GridSplit );
            GridSplit.Location = new System.Drawing.Point( 0, 0 );
            GridSplit.Size = new System.Drawing.Size( 768, 576 );
            GridSplit.Dock = DockStyle.Fill;
            GridSplit.Orientation = Orientation.Vertical;
            // With the explicit 768-pixel width this gives 518, leaving about 250 pixels (less the
            // 5-pixel splitter) for the grid. Panel2 is fixed, so the grid keeps its width while
            // the plot stretches. The user may drag this splitter, and its position is saved
            // through GetMonPlotSplit.
            GridSplit.SplitterDistance = GridSplit.Width - 250;
            GridSplit.FixedPanel = FixedPanel.Panel2;
            GridSplit.SplitterWidth = 5;
            GridSplit.BorderStyle = BorderStyle.Fixed3D;
            GridSplit.IsSplitterFixed = false;
            GridSplit.Name = "GridSplit";

            ScrollSplit = new SplitContainer();
            GridSplit.Panel1.Controls.Add( ScrollSplit );
            ScrollSplit.Location = new System.Drawing.Point( 0, 0 );
            ScrollSplit.Size = new System.Drawing.Size( 768, 576 );
            ScrollSplit.Dock = DockStyle.Fill;
            ScrollSplit.Orientation = Orientation.Horizontal;
            // 576 - 20 = 556, which leaves a strip about 20 pixels high (less the 1-pixel
            // splitter) for the scroll bar. Panel2 is fixed, so only the plot grows with the
            // window.
            ScrollSplit.SplitterDistance = ScrollSplit.Height - 20;
            ScrollSplit.FixedPanel = FixedPanel.Panel2;
            ScrollSplit.SplitterWidth = 1;
            ScrollSplit.BorderStyle = BorderStyle.Fixed3D;
            ScrollSplit.IsSplitterFixed = true;
            GridSplit.Name = "ScrollSplit";
        }

        /// <summary>
        /// Lays out the bottom strip. Controls sit at fixed x positions about 100 pixels apart and
        /// all use TextFont.
        /// </summary>
        private void InitButtonPanel()
        {
            HorzScaleLabel = new System.Windows.Forms.Label();
            ButtonSplit.Panel2.Controls.Add( HorzScaleLabel );
            HorzScaleLabel.Font = TextFont;
            HorzScaleLabel.AutoSize = true;
            HorzScaleLabel.Location = new System.Drawing.Point( 30, 17 );
            HorzScaleLabel.Name = "HorzScaleLabel";
            HorzScaleLabel.Size = new System.Drawing.Size( 80, 26 );
            HorzScaleLabel.TabIndex = 0;
            HorzScaleLabel.Text = "Horizontal";

            HorzComboBox = new System.Windows.Forms.ComboBox();
            ButtonSplit.Panel2.Controls.Add( HorzComboBox );
            HorzComboBox.Font = TextFont;
            HorzComboBox.Location = new System.Drawing.Point( 100, 15 );
            HorzComboBox.Size = new System.Drawing.Size( 80, 26 );
            HorzComboBox.FlatStyle = FlatStyle.Standard;
            HorzComboBox.BackColor = System.Drawing.SystemColors.Control;
            HorzComboBox.Name = "HorzComboBox";
            // The item order is significant: HorzComboBox_SelectedIndexChanged maps indexes 0 to 6
            // to screen widths, and GetMonPlotScale and LoadMonPlotScale save and restore the
            // index, not the text.
            HorzComboBox.Items.Add( "0.5 Sec" );
            HorzComboBox.Items.Add( "1 Sec" );
            HorzComboBox.Items.Add( "2 Sec" );
            HorzComboBox.Items.Add( "5 Sec" );
            HorzComboBox.Items.Add( "10 Sec" );
            HorzComboBox.Items.Add( "20 Sec" );
            HorzComboBox.Items.Add( "50 Sec" );
            // Text is set before the handler is attached, so no handler runs for it here.
            // SelectedIndex is not set here.
            HorzComboBox.Text = "2 Sec";
            HorzComboBox.SelectedIndexChanged += new System.EventHandler( this.HorzComboBox_SelectedIndexChanged);

            PauseButton = new Button();
            ButtonSplit.Panel2.Controls.Add( PauseButton );
            PauseButton.Font = TextFont;
            PauseButton.Location = new System.Drawing.Point( 230, 15 );
            PauseButton.Size = new System.Drawing.Size( 80, 26 );
            PauseButton.Name = "PauseButton";
            PauseButton.Text = "Pause";
            PauseButton.Click += new System.EventHandler( this.PauseButton_Click );

            PlayButton = new Button();
            ButtonSplit.Panel2.Controls.Add( PlayButton );
            PlayButton.Font = TextFont;
            PlayButton.Location = new System.Drawing.Point( 330, 15 );
            PlayButton.Size = new System.Drawing.Size( 80, 26 );
            PlayButton.Name = "PlayButton";
            PlayButton.Text = "Play";
            PlayButton.Click += new System.EventHandler( this.PlayButton_Click );

            StopButton = new Button();
            ButtonSplit.Panel2.Controls.Add( StopButton );
            StopButton.Font = TextFont;
            StopButton.Location = new System.Drawing.Point( 430, 15 );
            StopButton.Size = new System.Drawing.Size( 80, 26 );
            StopButton.Name = "StopButton";
            StopButton.Text = "Stop";
            StopButton.Click += new System.EventHandler( this.StopButton_Click );

            AutoScaleButton = new Button();
            ButtonSplit.Panel2.Controls.Add( AutoScaleButton );
            AutoScaleButton.Font = TextFont;
            AutoScaleButton.Location = new System.Drawing.Point( 530, 15 );
            AutoScaleButton.Size = new System.Drawing.Size( 80, 26 );
            AutoScaleButton.Name = "AutoScaleButton";
            AutoScaleButton.Text = "AutoScale";
            AutoScaleButton.Click += new System.EventHandler( this.AutoScaleButton_Click );

            TimeDeltaLabel = new System.Windows.Forms.Label();
            ButtonSplit.Panel2.Controls.Add( TimeDeltaLabel );
            TimeDeltaLabel.Font = TextFont;
            TimeDeltaLabel.AutoSize = true;
            TimeDeltaLabel.Location = new System.Drawing.Point( 630, 17 );
            TimeDeltaLabel.Name = "TimeDeltaLabel";
            TimeDeltaLabel.Size = new System.Drawing.Size( 80, 26 );
            TimeDeltaLabel.TabIndex = 0;
            TimeDeltaLabel.Text = "Time Delta";

            TimeDataLabel = new System.Windows.Forms.Label();
            ButtonSplit.Panel2.Controls.Add( TimeDataLabel );
            TimeDataLabel.Font = TextFont;
            TimeDataLabel.AutoSize = true;
            TimeDataLabel.Location = new System.Drawing.Point( 710, 17 );
            TimeDataLabel.Name = "TimeDataLabel";
            TimeDataLabel.Size = new System.Drawing.Size( 80, 26 );
            TimeDataLabel.TabIndex = 0;
            // Placeholder text. UpdateCursorDisplay replaces it with the cursor time difference.
            TimeDataLabel.Text = "TimeDataLabel";

        }

        private void InitGridPanel()
        {
            MonPlotGrid = new System.Windows.Forms.DataGridView();
            MonPlotGrid.Name = "MonPlotGrid";
            GridSplit.Panel2.Controls.Add( MonPlotGrid );
            MonPlotGrid.Font = TextFont;
            // Users cannot add or delete rows directly. The row count follows MonPlotList, which
            // UpdateTraceNames resizes.
            MonPlotGrid.AllowUserToAddRows = false;
            MonPlotGrid.AllowUserToDeleteRows = false;
            MonPlotGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            MonPlotGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            MonPlotGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            MonPlotGrid.Location = new System.Drawing.Point( 3, 3 );
            MonPlotGrid.RowHeadersVisible = false;
            MonPlotGrid.GridColor = System.Drawing.Color.Black;
            MonPlotGrid.BackColor = System.Drawing.Color.Black;
            MonPlotGrid.BackgroundColor = System.Drawing.Color.Black;
            MonPlotGrid.ForeColor = System.Drawing.Color.White;
            MonPlotGrid.Dock = DockStyle.Fill;

            MonPlotList = new BindingList<MonPlotGui>();
            MonPlotGrid.DataSource = MonPlotList;

            // This overrides the TextFont assigned a few lines above. The grid uses the owner's
            // sized font.
            MonPlotGrid.Font = ParentProduct.main_hub.SizedFont;

            MonPlotGrid.SelectionChanged += new EventHandler( this.MonPlotGrid_SelectionChanged );
            MonPlotGrid.CellMouseClick += new DataGridViewCellMouseEventHandler( this.MonPlotGrid_CellMouseClick );

        }

        /// <summary>
        /// The context menu is not attached to the grid. MonPlotGrid_CellMouseClick shows it by
        /// hand, so it appears only after a right-click on a data row.
        /// </summary>
        private void InitGridMenu()
        {
            PopUpMenu = new System.Windows.Forms.ContextMenu();
            PopUpItemOne = new System.Windows.Forms.MenuItem( "Limits" );
            PopUpMenu.MenuItems.Add( PopUpItemOne );
            PopUpItemTwo = new System.Windows.Forms.MenuItem( "Color" );
            PopUpMenu.MenuItems.Add( PopUpItemTwo );
            PopUpItemOne.Click += new System.EventHandler( this.PopUpItemOne_Click );
            PopUpItemTwo.Click += new System.EventHandler( this.PopUpItemTwo_Click );
        }

        private void InitPlotPanel()
        {
            // The plot gets both the owner and this form.
            plotMonitor = new PlotMonitor( ParentProduct, this );
            ScrollSplit.Panel1.Controls.Add( plotMonitor );
            plotMonitor.Location = new System.Drawing.Point( 0, 0 );
            plotMonitor.Dock = DockStyle.Fill;
            plotMonitor.Name = "plotMonitor";

            HorzScrollBar = new System.Windows.Forms.HScrollBar();
            ScrollSplit.Panel2.Controls.Add( HorzScrollBar );
            HorzScrollBar.Location = new System.Drawing.Point( 20, 40 );
            HorzScrollBar.Dock = DockStyle.Fill;
            HorzScrollBar.Name = "HorzScrollBar";
            HorzScrollBar.Size = new System.Drawing.Size( 400, 20 );
            HorzScrollBar.Minimum = 0;
            // Starting range of 0 to 10000. Scroll events go straight to plotMonitor, and
            // UpdateScrollBarScale is called again whenever the time scale changes.
            HorzScrollBar.Maximum = 10000;
            HorzScrollBar.LargeChange = 10000;
            HorzScrollBar.Scroll += new ScrollEventHandler( this.HorzScrollBar_Scroll );

        }

        /// <summary>
        /// A user close only hides the window and cancels, so the same instance, its channel list
        /// and its plot history survive and can be shown again.
        /// </summary>
        protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
        {
            FormClosingEventArgs fe = e as FormClosingEventArgs;
            // A close that carries no FormClosingEventArgs is treated like a user close. Other
            // reasons, such as application exit or the owner closing, let the close go ahead.
            if( fe == null || fe.CloseReason == CloseReason.UserClosing )
            {
                Visible = false;
                e.Cancel = true;
            }
            base.OnClosing( e );
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Runs the column set-up only while column 4 is still editable, so the relabelling happens
        /// once, after binding has produced more than four columns. Later calls only refresh the
        /// cursor values. The display order becomes Sel, Name, Data, Cur 1, Cur 2, Delta, and each
        /// rename is skipped if its property column does not exist.
        /// </summary>
        public void AdjustGui()
        {
            if( MonPlotGrid != null && MonPlotGrid.Columns.Count > 4 && !MonPlotGrid.Columns[4].ReadOnly )
            {
                MonPlotGrid.Columns[0].ReadOnly = true;
                MonPlotGrid.Columns[1].ReadOnly = true;
                MonPlotGrid.Columns[2].ReadOnly = true;
                MonPlotGrid.Columns[3].ReadOnly = true;
                MonPlotGrid.Columns[4].ReadOnly = true;
                MonPlotGrid.Columns[5].ReadOnly = true;

                // The column at collection index 5 takes up whatever width the other auto-sized
                // columns leave.
                MonPlotGrid.Columns[5].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                if( MonPlotGrid.Columns["Selected"] != null )
                {
                    MonPlotGrid.Columns["Selected"].HeaderText = "Sel";
                    MonPlotGrid.Columns["Selected"].DisplayIndex = 0;
                }
                if( MonPlotGrid.Columns["Name"] != null )
                {
                    MonPlotGrid.Columns["Name"].HeaderText = "Name";
                    MonPlotGrid.Columns["Name"].DisplayIndex = 1;
                }
                if( MonPlotGrid.Columns["Data"] != null )
                {
                    MonPlotGrid.Columns["Data"].HeaderText = "Data";
                    MonPlotGrid.Columns["Data"].DisplayIndex = 2;
                }
                if( MonPlotGrid.Columns["CursorOne"] != null )
                {
                    MonPlotGrid.Columns["CursorOne"].HeaderText = "Cur 1";
                    MonPlotGrid.Columns["CursorOne"].DisplayIndex = 3;
                }
                if( MonPlotGrid.Columns["CursorTwo"] != null )
                {
                    MonPlotGrid.Columns["CursorTwo"].HeaderText = "Cur 2";
                    MonPlotGrid.Columns["CursorTwo"].DisplayIndex = 4;
                }
                if( MonPlotGrid.Columns["DeltaY"] != null )
                {
                    MonPlotGrid.Columns["DeltaY"].HeaderText = "Delta";
                    MonPlotGrid.Columns["DeltaY"].DisplayIndex = 5;
                }
            }

            UpdateCursorDisplay();
        }

        /// <summary>
        /// Reads each plot channel's value at cursor one and cursor two and writes them, and their
        /// difference, to the matching row with two decimals. For example, 1.234 and 3.5 give
        /// "1.23", "3.50" and "2.27". Channels without a row are skipped, and rows without a
        /// channel are left unchanged.
        /// </summary>
        public void UpdateCursorDisplay()
        {
            if( plotMonitor != null && MonPlotList != null )
            {
                int Index1 = plotMonitor.GetCursorOneIndex();
                int Index2 = plotMonitor.GetCursorTwoIndex();
                double data1;
                double data2;
                int count = plotMonitor.GetChanCount();
                for( int chan = 0; chan < count; chan++ )
                {
                    data1 = plotMonitor.GetMonData( chan, Index1 );
                    data2 = plotMonitor.GetMonData( chan, Index2 );
                    if( chan < MonPlotList.Count )
                    {
                        // The Data column shows plotMonitor's display text for the channel with a
                        // second argument of 0, separate from the two cursor columns.
                        MonPlotList[chan].Data = plotMonitor.GetDisplayData( chan, 0 );
                        MonPlotList[chan].CursorOne = data1.ToString("F2");
                        MonPlotList[chan].CursorTwo = data2.ToString("F2");
                        MonPlotList[chan].DeltaY = ( data2 - data1 ).ToString("F2");
                    }
                }
                TimeDataLabel.Text = plotMonitor.GetCursorTimeDelta();
            }
        }

        /// <summary>
        /// Entry point for one line of monitor text. The plot stores it. PutImportData replays
        /// imported lines through here.
        /// </summary>
        public void displayMonitorData( string strData )
        {
            if( plotMonitor != null )
            {
                plotMonitor.SaveMonitorData( strData );
            }
        }

        /// <summary>
        /// The first import line is the header written by GetExportNames. Its first field is the
        /// date and is dropped, and the rest become trace names, so "d,Volts,Amps" yields Volts and
        /// Amps.
        /// </summary>
        private void PutImportNames( List<string> strImportList )
        {
            if( strImportList != null && strImportList.Count > 0 )
            {
                string strColumn1 = strImportList[0] as string;
                string[] aFields = strColumn1.Split( ',' );
                List<string> listFields = new List<string>( aFields );
                if( listFields.Count > 0 )
                {
                    listFields.RemoveAt( 0 );
                }
                UpdateTraceNames( listFields );
            }
        }

        /// <summary>
        /// Resizes MonPlotList to match the name count by adding blank rows or removing from the
        /// end, so the rows that stay keep their place. Only names that differ are reassigned. The
        /// trace colours are re-applied even when the list is null.
        /// </summary>
        public void UpdateTraceNames( List<string> strList )
        {
            if( strList != null )
            {
                while( MonPlotList.Count < strList.Count )
                {
                    MonPlotList.Add( new MonPlotGui() );
                }
                while( MonPlotList.Count > strList.Count )
                {
                    MonPlotList.RemoveAt( MonPlotList.Count - 1 );
                }
                for( int ii = 0; ii < strList.Count; ii++ )
                {
                    if( MonPlotList[ii].Name != strList[ii] )
                    {
                        MonPlotList[ii].Name = strList[ii];
                    }
                }
            }

            UpdateTraceColors();
        }

        /// <summary>
        /// Paints every cell of row i in plotMonitor's colour for trace i on a black background.
        /// This depends on the grid rows staying in list order.
        /// </summary>
        public void UpdateTraceColors()
        {
            for( int ii = 0; ii < MonPlotGrid.RowCount; ii++ )
            {
                Color theColor = plotMonitor.GetTraceColor( ii );
                for( int jj = 0; jj < MonPlotGrid.ColumnCount; jj++ )
                {
                    MonPlotGrid[jj, ii].Style.ForeColor = theColor;
                    MonPlotGrid[jj, ii].Style.BackColor = Color.Black;
                }
            }

            if( MonPlotGrid != null && MonPlotGrid.ColumnCount > 3 )
            {
                // Header visual styles are turned off so these header colours show. The columns
                // are picked by collection index, not by display position.
                MonPlotGrid.EnableHeadersVisualStyles = false;
                MonPlotGrid.Columns[3].HeaderCell.Style.BackColor = Color.LightBlue;
                MonPlotGrid.Columns[4].HeaderCell.Style.BackColor = Color.LightPink;
            }
        }

        /// <summary>
        /// Invalidate only queues a repaint of the plot. The drawing happens on the next paint.
        /// </summary>
        public void RefreshMonPlotScreen()
        {
            if( plotMonitor != null )
            {
                plotMonitor.Invalidate();
            }
        }

        private void ImportMenuItem_Click( object sender, EventArgs e )
        {
            FileImportClick();
        }

        /// <summary>
        /// Stops the plot before reading the file so live lines do not mix with imported ones.
        /// Names are applied before data so the rows exist when the values arrive.
        /// </summary>
        public void FileImportClick()
        {
            plotMonitor.SetStop();
            string strImportFilename = ParentProduct.GetImportFileName("csv" );
            List<string> listImport = ParentProduct.FileImport( strImportFilename );
            PutImportNames( listImport );
            PutImportData( listImport );
        }

        public void PutImportData( List<string> strImportList )
        {
            // Clears the plot history, so an import replaces what was shown rather than appending
            // to it.
            plotMonitor.SetStop();
            plotMonitor.ClearHistory();
            // Starting at -1 skips the header line. With three lines, only the second and third
            // reach displayMonitorData.
            int index = -1;
            foreach( string line in strImportList )
            {
                if( index >= 0 )
                {
                    displayMonitorData( line );
                }
                index++;
            }
        }

        // we need to get all the names in the list
        private void ExportMenuItem_Click( object sender, EventArgs e )
        {
            // Pauses, rather than stops, the plot before its data is read for export.
            plotMonitor.SetPause();
            string strFilename = "Monitor Plot ";
            // The header line comes first, then the plot's data, in the layout that
            // FileImportClick reads back.
            string sendData = GetExportNames();
            sendData += plotMonitor.GetExportData();
            if( sendData.Length > 0 )
            {
                ParentProduct.FileExport( sendData, strFilename );
            }
        }

        /// <summary>
        /// Builds the CSV header: today's date, then each non-null row name after a comma, then a
        /// newline. For example, "&lt;date&gt;,Volts,Amps\n". PutImportNames drops the first field,
        /// so exported names come back on import.
        /// </summary>
        private string GetExportNames()
        {
            string myData = DateTime.Now.ToString("MM/dd/yyyy");
            foreach( MonPlotGui traceRow in MonPlotList )
            {
                if( traceRow != null )
                {
                    string theName = traceRow.Name;
                    myData = myData + "," + theName;
                }
            }
            myData += "\n";
            return myData;
        }

        private void ExitMenuItem_Click( object sender, EventArgs e )
        {
            // Close goes through OnClosing, which turns a user close into a hide.
            Close();
        }

        /// <summary>
        /// Forwards the scroll event, unchanged, to the plot, which handles the position itself.
        /// </summary>
        private void HorzScrollBar_Scroll( object sender, ScrollEventArgs e )
        {
            plotMonitor.HorzScrollBar_Scroll( e );
        }

        private void PauseButton_Click( object sender, EventArgs e )
        {
            plotMonitor.SetPause();
        }

        private void PlayButton_Click( object sender, EventArgs e )
        {
            plotMonitor.SetPlay();
        }

        private void StopButton_Click( object sender, EventArgs e )
        {
            plotMonitor.SetStop();
        }

        private void AutoScaleButton_Click( object sender, EventArgs e )
        {
            plotMonitor.SetAutoScale();
        }

        /// <summary>
        /// Each value is 100 times the seconds shown in the item, so "0.5 Sec" gives 50 and "2 Sec"
        /// gives 200. Index -1 matches no case and leaves the width unchanged, but the scroll bar
        /// is still rescaled and the plot redrawn.
        /// </summary>
        private void HorzComboBox_SelectedIndexChanged( object sender, System.EventArgs e )
        {
            int sel = HorzComboBox.SelectedIndex;

            switch( sel )
            {
                case 0:
                    plotMonitor.xScreenDataMax = 50;
                    break;
                case 1:
                    plotMonitor.xScreenDataMax = 100;
                    break;
                case 2:
                    plotMonitor.xScreenDataMax = 200;
                    break;
                case 3:
                    plotMonitor.xScreenDataMax = 500;
                    break;
                case 4:
                    plotMonitor.xScreenDataMax = 1000;
                    break;
                case 5:
                    plotMonitor.xScreenDataMax = 2000;
                    break;
                case 6:
                    plotMonitor.xScreenDataMax = 5000;
                    break;
            }

            // The scroll bar scale is updated before the redraw so the redraw uses the new screen
            // width.
            plotMonitor.UpdateScrollBarScale();
            plotMonitor.RedrawBmp();
        }

        /// <summary>
        /// Passes the grid's current row (0 when there is none) to the plot as the selected channel
        /// and redraws.
        /// </summary>
        private void MonPlotGrid_SelectionChanged( object sender, EventArgs e )
        {
            int RowIndex = GetGridRowSelection();
            plotMonitor.SetSelected( RowIndex );
            plotMonitor.RedrawBmp();
        }

        /// <summary>
        /// A left click on the header of column index 0 checks every row if any is unchecked, and
        /// clears them all if all are checked. So 2 of 3 checked become 3 of 3, and 3 of 3 become
        /// none. A left click on a row's cell in that column flips that row. A right click on a
        /// data row selects it, records MenuRowIndex and opens the pop-up menu at the mouse
        /// position.
        /// </summary>
        private void MonPlotGrid_CellMouseClick( object sender, DataGridViewCellMouseEventArgs e )
        {
            if( e.Button == MouseButtons.Left )
            {
                if( e.RowIndex == -1 && e.ColumnIndex == 0 )
                {
                    bool all = false;
                    if( GetSelectedCount() < MonPlotList.Count )
                    {
                        all = true;
                    }
                    foreach( MonPlotGui trace in MonPlotList )
                    {
                        trace.Selected = all;
                    }
                    // Repaints so the changed check boxes show at once.
                    MonPlotGrid.Refresh();
                }
                else if( e.RowIndex >= 0 && e.RowIndex < MonPlotList.Count
                    && e.ColumnIndex == 0 )
                {
                    bool value = MonPlotList[e.RowIndex].Selected;
                    value = !value;
                    MonPlotList[e.RowIndex].Selected = value;
                    MonPlotGrid.Refresh();
                }
            }
            else if( e.Button == MouseButtons.Right )
            {
                if( e.RowIndex >= 0 && e.RowIndex < MonPlotList.Count )
                {
                    if( MonPlotGrid != null && e.RowIndex < MonPlotGrid.RowCount )
                    {
                        MonPlotGrid.ClearSelection();
                        MonPlotGrid.Rows[e.RowIndex].Selected = true;
                    }
                    MenuRowIndex = e.RowIndex;
                    // Cursor.Position is in screen coordinates, and Show expects coordinates
                    // relative to the grid, so the point is converted first.
                    Point ptClient = MonPlotGrid.PointToClient( Cursor.Position );
                    PopUpMenu.Show( MonPlotGrid, ptClient );
                }
            }
            MonPlotGrid.Invalidate();
        }

        /// <summary>
        /// Counts the checked rows. The header toggle in MonPlotGrid_CellMouseClick compares this
        /// count with the row total.
        /// </summary>
        private int GetSelectedCount()
        {
            int retVal = 0;
            foreach( MonPlotGui trace in MonPlotList )
            {
                if( trace.Selected == true )
                {
                    retVal++;
                }
            }
            return retVal;
        }

        private void PromptAxisMinMax( int RowIndex )
        {
            // The channel is selected first because GetSelectedChannel returns whichever channel
            // the plot currently has selected.
            plotMonitor.SetSelected( RowIndex );
            MonChannel chan = plotMonitor.GetSelectedChannel();
            if( chan != null )
            {
                double DispMin = (double)chan.DisplayMin;
                double DispMax = (double)chan.DisplayMax;
                double FixedMin = chan.UserMinY;
                double FixedMax = chan.UserMaxY;
                double dataMin = (double)chan.DisplayMin;
                double dataMax = (double)chan.DisplayMax;
                bool minOn = chan.UserMinActive;
                bool maxOn = chan.UserMaxActive;
                string units = "";
                string name = GetChannelName( RowIndex );

                VertAxisForm valueForm = new VertAxisForm( DispMin, DispMax, FixedMin, FixedMax,
                    dataMin, dataMax, minOn, maxOn, units, name );

                // On OK, each limit is set from the dialog or cleared, according to its check box.
                // On Cancel, both limits stay as they were. The dialog is disposed either way.
                if( valueForm.ShowDialog() == DialogResult.OK )
                {
                    if( valueForm.GetMinFixedOn() == true )
                    {
                        chan.SetUserMin( valueForm.GetFixedMin() );
                    }
                    else
                    {
                        chan.ClearUserMin();
                    }
                    if( valueForm.GetMaxFixedOn() == true )
                    {
                        chan.SetUserMax( valueForm.GetFixedMax() );
                    }
                    else
                    {
                        chan.ClearUserMax();
                    }
                }

                valueForm.Dispose();
            }
        }

        /// <summary>
        /// Returns an empty string for an index outside the list.
        /// </summary>
        private string GetChannelName( int RowIndex )
        {
            string retVal = "";
            if( RowIndex >= 0 && RowIndex < MonPlotList.Count )
            {
                retVal = MonPlotList[RowIndex].Name;
            }
            return retVal;
        }

        /// <summary>
        /// Returns 0 when the grid has no current row, so callers fall back to the first channel.
        /// </summary>
        public int GetGridRowSelection()
        {
            int retVal = 0;
            if( MonPlotGrid != null && MonPlotGrid.CurrentRow != null )
            {
                retVal = MonPlotGrid.CurrentRow.Index;
            }
            return retVal;
        }

        /// <summary>
        /// Reports false when there is no plot.
        /// </summary>
        public bool GetStop()
        {
            bool retVal = false;
            if( plotMonitor != null )
            {
                retVal = plotMonitor.GetStop();
            }
            return retVal;
        }

        /// <summary>
        /// Passes limit settings through as text. The format belongs to plotMonitor, and
        /// LoadMonPlotMinMax accepts the same text.
        /// </summary>
        public string GetMonPlotMinMax( int RowIndex )
        {
            string retVal = "";
            if( plotMonitor != null )
            {
                retVal = plotMonitor.GetMonPlotMinMax( RowIndex );
            }
            return retVal;
        }

        public void LoadMonPlotMinMax( string strIniLine )
        {
            if( plotMonitor != null )
            {
                plotMonitor.LoadMonPlotMinMax( strIniLine );
            }
        }

        /// <summary>
        /// Returns black when there is no plot. LoadMonPlotColor restores from a settings line.
        /// </summary>
        public Color GetMonPlotColor( int RowIndex )
        {
            Color retVal = Color.Black;
            if( plotMonitor != null )
            {
                retVal = plotMonitor.GetTraceColor( RowIndex );
            }
            return retVal;
        }

        public void LoadMonPlotColor( string strIniLine )
        {
            if( plotMonitor != null )
            {
                plotMonitor.LoadMonPlotColor( strIniLine );
            }
        }

        /// <summary>
        /// Saves the combo index as text. It is -1 if no scale has been chosen.
        /// </summary>
        public string GetMonPlotScale()
        {
            return HorzComboBox.SelectedIndex.ToString();
        }

        /// <summary>
        /// Text that cannot be parsed gives 0, the 0.5-second scale. Setting SelectedIndex raises
        /// SelectedIndexChanged when it changes, so the plot width updates too. A saved -1 clears
        /// the selection.
        /// </summary>
        public void LoadMonPlotScale( string strScaleIndex )
        {
            int index = 0;
            int.TryParse( strScaleIndex, out index );
            if( index < HorzComboBox.Items.Count )
            {
                HorzComboBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Pixels from the left edge of GridSplit to the splitter, which sets the plot's width and
        /// so the grid's. LoadMonPlotSplit restores it.
        /// </summary>
        public string GetMonPlotSplit()
        {
            string retVal = GridSplit.SplitterDistance.ToString();
            return retVal;
        }

        public void LoadMonPlotSplit( string strSplit )
        {
            int split = 0;
            int.TryParse( strSplit, out split );
            GridSplit.SplitterDistance = split;
        }

        public string GetMonPlotWidth()
        {
            string retVal = Width.ToString();
            return retVal;
        }

        /// <summary>
        /// Restores the window width saved by GetMonPlotWidth. Text that cannot be parsed gives 0.
        /// </summary>
        public void LoadMonPlotWidth( string strWidth )
        {
            int width = 0;
            int.TryParse( strWidth, out width );
            Width = width;
        }

        /// <summary>
        /// The "Limits" item edits the row recorded at the right-click.
        /// </summary>
        private void PopUpItemOne_Click( object sender, System.EventArgs e )
        {
            PromptAxisMinMax( MenuRowIndex );
        }

        /// <summary>
        /// The "Color" item opens with the trace's current colour and applies the choice to the
        /// plot only on OK. The dialog is disposed afterwards.
        /// </summary>
        private void PopUpItemTwo_Click( object sender, System.EventArgs e )
        {
            ColorDialog myDialog = new ColorDialog();
            if( plotMonitor != null )
            {
                myDialog.Color = plotMonitor.GetTraceColor( MenuRowIndex );
            }
             if (myDialog.ShowDialog(this) == DialogResult.OK && plotMonitor != null)
               {
                  plotMonitor.SetTraceColor( MenuRowIndex, myDialog.Color );
               }

            myDialog.Dispose();
        }

    }
}
