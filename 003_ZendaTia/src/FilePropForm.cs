/*
 * A column of label and box rows placed by a running RowY cursor, so rows appear in the order the
 * constructor adds them. Every text box starts read-only and the location combo disabled. The
 * caller fills the fields through the Set methods and properties, may call AllowEditing, shows the
 * dialog, and after OK reads everything back through the Get methods and properties. StartPosition
 * is Manual, so where the form appears is left to the caller.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZendaTia
{
  /// <summary>
  /// Properties of a transferred recording (date, location, elapsed times, speed, weather,
  /// notes), which StoreFileProperties appends to the .dqi. Read-only until AllowEditing.
  /// </summary>
  public class FilePropForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// Public so the caller can fill its item list; its Text, typed or picked, is what
    /// GetLocationStr returns.
    /// </summary>
    public System.Windows.Forms.ComboBox cmbLocation;
    private System.Windows.Forms.Label FileNameText;
    private System.Windows.Forms.TextBox DateText, Et60ftText, Et330ftText, Et8miText, Et1000ftText, Et4miText;
    private System.Windows.Forms.TextBox SpeedText, TempText, HumidityText, NotesText;
    private System.Windows.Forms.CheckBox ApplyToAllCheck;
    private System.Windows.Forms.CheckBox LaunchCheck;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.Button CancelButton2;
    /// <summary>
    /// Y position for the next row, advanced by AddTextRow and the constructor; it matters only
    /// while the constructor runs.
    /// </summary>
    private int RowY = 10;

    public FilePropForm()
    {
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.Manual;
      this.Text = "File Properties";
      this.ClientSize = new System.Drawing.Size(360, 520);

      this.FileNameText = new System.Windows.Forms.Label();
      this.Controls.Add(this.FileNameText);
      this.FileNameText.Location = new System.Drawing.Point(10, RowY);
      this.FileNameText.Size = new System.Drawing.Size(340, 20);
      // Each row advances RowY by its height plus 8: a 20-pixel row moves it 28, the 80-pixel
      // Notes box 88.
      RowY += 28;

      DateText = AddTextRow("Date", 20);
      // Today's date in the machine's short format; SetDateTime replaces it.
      DateText.Text = DateTime.Now.ToShortDateString();
      AddLabel("Location");
      this.cmbLocation = new System.Windows.Forms.ComboBox();
      this.Controls.Add(this.cmbLocation);
      // Same x column (130) and width as AddTextRow's boxes, on the row AddLabel has just labelled
      // at the same RowY.
      this.cmbLocation.Location = new System.Drawing.Point(130, RowY);
      this.cmbLocation.Size = new System.Drawing.Size(220, 20);
      // ComboBox has no ReadOnly property, so it stays disabled until AllowEditing.
      this.cmbLocation.Enabled = false;
      RowY += 28;
      Et60ftText = AddTextRow("60 ft", 20);
      Et330ftText = AddTextRow("330 ft", 20);
      Et8miText = AddTextRow("1/8 mile", 20);
      Et1000ftText = AddTextRow("1000 ft", 20);
      Et4miText = AddTextRow("1/4 mile", 20);
      SpeedText = AddTextRow("Speed", 20);
      TempText = AddTextRow("Temperature", 20);
      HumidityText = AddTextRow("Humidity", 20);
      // Traced: 10, plus 28 for the file name, plus ten 28-pixel rows puts Notes at RowY 318; it
      // ends at 398 and RowY moves to 406.
      NotesText = AddTextRow("Notes", 80);
      NotesText.Multiline = true;
      // Enter starts a new line in Notes instead of pressing the OK AcceptButton.
      NotesText.AcceptsReturn = true;
      NotesText.ScrollBars = ScrollBars.Vertical;

      this.ApplyToAllCheck = new System.Windows.Forms.CheckBox();
      this.Controls.Add(this.ApplyToAllCheck);
      this.ApplyToAllCheck.Location = new System.Drawing.Point(10, RowY);
      this.ApplyToAllCheck.Size = new System.Drawing.Size(340, 20);
      this.ApplyToAllCheck.Text = "Apply to all transferred files";
      RowY += 24;
      this.LaunchCheck = new System.Windows.Forms.CheckBox();
      this.Controls.Add(this.LaunchCheck);
      this.LaunchCheck.Location = new System.Drawing.Point(10, RowY);
      this.LaunchCheck.Size = new System.Drawing.Size(340, 20);
      this.LaunchCheck.Text = "Open the files in the ReView viewer";
      // Starts ticked; LaunchSelriRix has no setter, so only the user can change it.
      this.LaunchCheck.Checked = true;
      // The check boxes took RowY from 406 to 430 and now to 464, where the buttons sit; they end
      // at 494, inside the 520-pixel client height.
      RowY += 34;

      this.OkButton = new System.Windows.Forms.Button();
      this.Controls.Add(this.OkButton);
      this.OkButton.Location = new System.Drawing.Point(40, RowY);
      this.OkButton.Size = new System.Drawing.Size(120, 30);
      this.OkButton.Text = "&OK";
      // Both buttons close through DialogResult alone; no field is checked, so the time, speed and
      // weather boxes come back exactly as typed.
      this.OkButton.DialogResult = DialogResult.OK;
      this.CancelButton2 = new System.Windows.Forms.Button();
      this.Controls.Add(this.CancelButton2);
      this.CancelButton2.Location = new System.Drawing.Point(200, RowY);
      this.CancelButton2.Size = new System.Drawing.Size(120, 30);
      this.CancelButton2.Text = "&Cancel";
      this.CancelButton2.DialogResult = DialogResult.Cancel;
      this.AcceptButton = this.OkButton;
      this.CancelButton = this.CancelButton2;

    } // end of FilePropForm constructor


    private void AddLabel(string strText)
    {
      Label MyLabel = new Label();
      this.Controls.Add(MyLabel);
      MyLabel.Location = new System.Drawing.Point(10, RowY + 3);
      MyLabel.Size = new System.Drawing.Size(115, 20);
      MyLabel.Text = strText;
    }

    private TextBox AddTextRow(string strText, int Height)
    {
      // The label is placed at the current RowY before it advances, so label and box share a row.
      AddLabel(strText);
      TextBox MyText = new TextBox();
      this.Controls.Add(MyText);
      MyText.Location = new System.Drawing.Point(130, RowY);
      MyText.Size = new System.Drawing.Size(220, Height);
      // Every row starts read-only; only AllowEditing clears it.
      MyText.ReadOnly = true;
      RowY += Height + 8;
      return MyText;
    }


    public void AllowEditing()
    {
      // Walks the form's direct controls, reaching every TextBox made by AddTextRow, Notes
      // included.
      foreach (Control MyControl in this.Controls)
      {
        if (MyControl is TextBox)
          ((TextBox)MyControl).ReadOnly = false;
      }
      cmbLocation.Enabled = true;

    } // end of AllowEditing method


    /// <summary>
    /// Shown at the top in a Label, so it stays fixed even after AllowEditing.
    /// </summary>
    public string FileName
    {
      get { return FileNameText.Text; }
      set { FileNameText.Text = value; }
    }

    public bool ApplyToAll
    {
      get { return ApplyToAllCheck.Checked; }
      set { ApplyToAllCheck.Checked = value; }
    }

    // the "open in the viewer" choice
    public bool LaunchSelriRix
    {
      get { return LaunchCheck.Checked; }
    }

    public string GetLocationStr() { return cmbLocation.Text; }
    public string GetDateTime() { return DateText.Text; }
    public void SetDateTime(string s) { DateText.Text = s; }
    public string GetElapsedTime60ft() { return Et60ftText.Text; }
    public void SetElapsedTime60ft(string s) { Et60ftText.Text = s; }
    public string GetElapsedTime330ft() { return Et330ftText.Text; }
    public void SetElapsedTime330ft(string s) { Et330ftText.Text = s; }
    public string GetElapsedTime8mi() { return Et8miText.Text; }
    public void SetElapsedTime8mi(string s) { Et8miText.Text = s; }
    public string GetElapsedTime1000ft() { return Et1000ftText.Text; }
    public void SetElapsedTime1000ft(string s) { Et1000ftText.Text = s; }
    public string GetElapsedTime4mi() { return Et4miText.Text; }
    public void SetElapsedTime4mi(string s) { Et4miText.Text = s; }
    public string GetSpeed() { return SpeedText.Text; }
    public void SetSpeed(string s) { SpeedText.Text = s; }
    public string GetTemp() { return TempText.Text; }
    public void SetTemp(string s) { TempText.Text = s; }
    public string GetHumidity() { return HumidityText.Text; }
    public void SetHumidity(string s) { HumidityText.Text = s; }
    // Lines are joined with '\n' (no '\r'), which SaveFilePropINI turns into tabs.
    public string GetNotes() { return string.Join("\n", NotesText.Lines); }
    /// <summary>
    /// Splitting on '\n' reverses GetNotes: "a\nb" becomes two lines and comes back as "a\nb".
    /// </summary>
    public void SetNotes(string s) { NotesText.Lines = s.Split('\n'); }

  } // end of FilePropForm class

} // end of namespace
