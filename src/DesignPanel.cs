/*
 * Provides an editing surface laid over a ControlPanel. It paints a bitmap snapshot of that panel
 * with grid dots and selection highlights, and turns mouse and keyboard input into selecting,
 * moving, resizing, placing, copying, cutting, pasting, deleting and restacking the panel's child
 * controls. Mouse handling is a state machine on MouseMode: hovering sets Select or Resize, a
 * press chooses the action, each drag step applies it against _mouseDownPos, and the release
 * commits it and resets the mode to None. Changes to the real controls only become visible once
 * UpdateBackground rebuilds the snapshot. The constructor suspends the panel's layout and reverses
 * its child order, and Dispose undoes both.
 */
namespace LiveForm
{
	using System;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;

	internal sealed class DesignPanel:Panel
	{
		#region ----------------------------------------------------->	fields
		/// <summary>
		/// Translucent fill (alpha 100) shared by the selection highlights and the rubber band, so
		/// the snapshot beneath stays visible.
		/// </summary>
		private static readonly Color SelectionColor = Color.FromArgb(100, 232, 237, 245);
		private static readonly SolidBrush SelectionBrush = new SolidBrush(SelectionColor);
		private static readonly Color FrameColor = Color.FromArgb(51,94,168);
		private static readonly Pen FramePen = new Pen(FrameColor);

		/// <summary>
		/// Factory used by Copy and CreateControl to produce new controls.
		/// </summary>
		public readonly ControlHandler ControlHandler;
		
		private readonly ControlPanel                  _controlPanel;
		/// <summary>
		/// Committed selection keyed by control Name; names must be unique, because Dictionary.Add
		/// throws on a duplicate key.
		/// </summary>
		private readonly Dictionary<string,ILiveFormControl>      _selectedControls = new Dictionary<string,ILiveFormControl>();
		/// <summary>
		/// Controls touched by the rubber band during the current drag; merged into
		/// _selectedControls on mouse up and cleared afterwards.
		/// </summary>
		private readonly Dictionary<string,ILiveFormControl>      _selectionFrameSelectedControls = new Dictionary<string,ILiveFormControl>();
		private readonly Stopwatch                     _watch = new Stopwatch();

		/// <summary>
		/// When true, placed and moved controls are snapped to the grid through AlignOnGrid.
		/// </summary>
		public  bool                                SnapOnGrid;
		/// <summary>
		/// Snapshot of _controlPanel rendered by UpdateBackground and drawn by OnPaint in place of
		/// the real controls.
		/// </summary>
		private Bitmap                              _backgroundBitmap;
		private ContextMenuStrip                    _cMsMouseMenu;
		private ToolStripMenuItem                   _copyToolStripMenuItem;
		private ToolStripMenuItem                   _cutToolStripMenuItem;
		private ToolStripMenuItem                   _deleteStripMenuItem;
		/// <summary>
		/// Control under the cursor at a right press; the context menu opens only if the release
		/// lands on the same control, or on empty space both times.
		/// </summary>
		private ILiveFormControl                    _mouseDownOnControl;
		/// <summary>
		/// Press position; during Move and Resize it is moved to the last applied point, so each
		/// drag step uses only the delta since the previous step.
		/// </summary>
		private Point                               _mouseDownPos;
		private Mode                                _mouseMode;
		private ToolStripMenuItem                   _moveOneLayerDownToolStripMenuItem;
		private ToolStripMenuItem                   _moveOneLayerUpToolStripMenuItem;
		/// <summary>
		/// Property window opened by the Properties command; at most one is kept open.
		/// </summary>
		private propertyForm                        _myPropertyForm;
		/// <summary>
		/// Where the property window was last closed, reused for the next one; Point.Empty means
		/// none yet.
		/// </summary>
		private Point                               _myPropertyFormPosition;
		private ToolStripMenuItem                   _pasteToolStripMenuItem;
		private ToolStripMenuItem                   _propertiesToolStripMenuItem;
		/// <summary>
		/// Two-element list from MouseNearControlsEdgeWithControl: index 0 holds the control at the
		/// edge or null, and index 1 holds the edge code as an int.
		/// </summary>
		private ArrayList                           _rezisingControl;
		/// <summary>
		/// Controls waiting to be placed by Paste or a PlaceControl click; PlaceControls clears it,
		/// so each cut or copy can be pasted once.
		/// </summary>
		private Dictionary<string,ILiveFormControl> _controlsToPlace = new Dictionary<string,ILiveFormControl>();
		/// <summary>
		/// Rubber band in client coordinates; it is Rectangle.Empty when no drag is active, which
		/// OnMouseUp uses to tell a click from a drag in PlaceControl mode.
		/// </summary>
		private Rectangle                           _selectionFrame;
		private ToolStripMenuItem                   _sendToBackToolStripMenuItem;
		private ToolStripMenuItem                   _sendToFrontToolStripMenuItem;
		private ToolStripSeparator                  _toolStripSeparator2;
		private ToolStripSeparator                  _toolStripSeparator3;
		private System.ComponentModel.IContainer    components;
		#endregion

		/// <summary>
		/// The control panel's layout stays suspended until Dispose. Sending the panel back and
		/// docking this one in front puts this panel over it, so mouse input over the area reaches
		/// this class. Refresh takes the first snapshot, which OnPaint needs before it can draw.
		/// </summary>
		public DesignPanel(ControlPanel panel,ControlHandler contHandler)
		{
			InitializeComponent();
			this._controlPanel = panel;
			this._controlPanel.SuspendLayout();
			this._controlPanel.SendToBack();
			this.ControlHandler = contHandler;
			// UserPaint with double buffering lets OnPaint redraw the whole snapshot without
			// flicker; Selectable lets Focus in OnMouseDown route keys to OnKeyDown.
			this.SetStyle(ControlStyles.UserPaint
			              | ControlStyles.AllPaintingInWmPaint
			              | ControlStyles.DoubleBuffer
			              | ControlStyles.Selectable, true);
			// Reversed here and again in Dispose, so the two calls cancel out when the designer
			// closes.
			ReverseControlOrder();
			this.Dock = DockStyle.Fill;
			this.BringToFront();
			Refresh();
		}


		/// <summary>
		/// The setter raises MouseModeChanged on every assignment, even when the value is
		/// unchanged; only the debug line is skipped in that case.
		/// </summary>
		public Mode MouseMode {
			get { return this._mouseMode; }
			set {
				if (!Equals(value,MouseMode)) Debug.WriteLine("MouseMode changed: " + value);
				this._mouseMode = value; OnMouseModeChanged(EventArgs.Empty);
			}
		}

		#region ----------------------------------------------------->	events
		public event EventHandler ControlClipboardChanged;
		void OnControlClipboardChanged(ControlClipboardChangedEventArgs e)
		{
			// The handler is copied into a local before the null check, so the check and the call
			// see the same delegate.
			EventHandler handler = ControlClipboardChanged;
			if (handler != null) {
				handler(this, e);
			}
		}

		public event EventHandler MouseModeChanged;
		void OnMouseModeChanged(EventArgs e)
		{
			EventHandler handler = MouseModeChanged;
			if (handler != null) {
				handler(this, e);
			}
		}
		#endregion

		#region ----------------------------------------------------->	eventhandler
		/// <summary>
		/// Paints in layers: the control snapshot, grid dots, a highlight for each selected
		/// control, then the rubber band.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The bitmap is drawn from (0,0) of the panel, so its source rectangle starts there too.
			e.Graphics.DrawImage(_backgroundBitmap,
			                     ClientRectangle,
			                     new Rectangle(Point.Empty,_controlPanel.Size),
			                     GraphicsUnit.Pixel);
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			
			int gridSize = (int)_controlPanel.getParameter("Gridsize");

			// A grid size of zero or less draws no dots.
			if (gridSize > 0) {
				for (int i = 0; i < Width; i=i+gridSize) {
					for (int j = 0; j < Height; j=j+gridSize) {
						// Reduces to DrawGridOverControls or no control at the point: with the
						// flag off, a 2x2 dot is skipped wherever a control covers the grid point.
						// With grid size 10 on a 100x50 panel, dots go at x 0 to 90 and y 0 to 40
						// in steps of 10.
						if (((LiveFormPanel)Parent).DrawGridOverControls
						    || !((LiveFormPanel)Parent).DrawGridOverControls
						    && _controlPanel.MouseOverControl(new Point(i,j)) == null)
							
							e.Graphics.FillEllipse(Brushes.DarkGray,new Rectangle(i,j,2,2));
								
					}
				}
			}

			Rectangle frame;
			
			// A control in both dictionaries is left unhighlighted, which matches OnMouseUp, where
			// the rubber band toggles such a control out of the selection.
			foreach (ILiveFormControl c in _selectedControls.Values) {//marking selected controls
				if (!_selectionFrameSelectedControls.ContainsKey(c.Name)) {
					frame = new Rectangle(c.Location,c.Size);
					e.Graphics.FillRectangle(SelectionBrush,frame);
					e.Graphics.DrawRectangle(FramePen,frame);
				}
			}
			foreach (ILiveFormControl c in _selectionFrameSelectedControls.Values) {
				if (!_selectedControls.ContainsKey(c.Name)) {
					frame = new Rectangle(c.Location,c.Size);
					e.Graphics.FillRectangle(SelectionBrush,frame);
					e.Graphics.DrawRectangle(FramePen,frame);
				}
			}

			e.Graphics.FillRectangle(SelectionBrush,_selectionFrame);
			e.Graphics.DrawRectangle(FramePen, _selectionFrame);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			//handle mouse move
			LFMouseEventArgs lfe = new LFMouseEventArgs(e);
			// Subscribers of MouseMove receive LFMouseEventArgs and can set Cancel to stop the
			// designer's handling of this move.
			base.OnMouseMove(lfe);
			if (lfe.Cancel) return;
			
			if (e.Button == MouseButtons.None) {
				// Hovering updates the cursor and, through SetMouseCursor, switches between Select
				// and Resize; CopySize and PlaceControl are kept because they are waiting for a
				// click.
				if (MouseMode != Mode.CopySize && MouseMode != Mode.PlaceControl) {
					SetMouseCursor(_controlPanel.MouseNearControlsEdge(e.Location));
				}
				

			} else if (e.Button == MouseButtons.Left) {
				
				
				// In PlaceControl a drag only sizes the rubber band, and OnMouseUp uses it as the
				// new control's bounds.
				if (MouseMode == Mode.PlaceControl) {
					DrawSelectionFrame(e);
					Invalidate();
					
				} else if (MouseMode == Mode.Resize) {
					ReziseControl(e.Location);
					Invalidate();
					
				} else if (MouseMode == Mode.Move) {
					MoveControls(e.Location);
					
				} else if (MouseMode == Mode.Selectionframe) {
					SelectControls(e);
					
				} else if(MouseMode == Mode.Select
				          || MouseMode == Mode.Selectionframe) {
					
					// In Select mode the first drag step decides the action. Dragging a control
					// adds it to the selection (replacing the selection unless Ctrl is held) and
					// switches to Move; dragging from empty space starts a rubber band.
					ILiveFormControl c = _controlPanel.MouseOverControl(e.Location);
					if (c != null) {
						if (!_selectedControls.ContainsKey(c.Name)) {
							if (ModifierKeys != Keys.Control && ModifierKeys != Keys.ControlKey) {
								_selectedControls.Clear();
							}
							_selectedControls.Add(c.Name,c);
						}
						MouseMode = Mode.Move;
						MoveControls(e.Location);
						
					} else {
						MouseMode = Mode.Selectionframe;
						SelectControls(e);
					}
				}
			}
		}

		//set some parameters
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A canceled press resets the mode to None, so no later move or release acts on it.
			LFMouseEventArgs lfe = new LFMouseEventArgs(e);
			base.OnMouseDown(lfe);
			if (lfe.Cancel) {
				MouseMode = Mode.None;
				return;
			}
			
			Focus();
			// Starting point for the rubber band, moves and resizes, and the paste position used
			// by the context menu.
			_mouseDownPos = e.Location;
			_watch.Start();
			
			ILiveFormControl c = _controlPanel.MouseOverControl(e.Location);
			
			// Queried before the branch, so that Resize mode, which was set earlier by hovering,
			// knows which control and edge were grabbed.
			_rezisingControl = _controlPanel.MouseNearControlsEdgeWithControl(e.Location);
			
			// && binds tighter than ||, so this reads (control under cursor && CopySize) ||
			// PlaceControl. Both modes are kept and completed in OnMouseUp; a CopySize press on
			// empty space falls through to the last branch and becomes Select.
			if (c != null && MouseMode == Mode.CopySize || MouseMode == Mode.PlaceControl) {
				if (MouseMode == Mode.PlaceControl) _mouseDownPos = e.Location;

				
				
			} else if (MouseMode == Mode.Resize && _rezisingControl[0] != null) {
				// The grabbed control becomes the only selection.
				SetMouseCursor((int)_rezisingControl[1]);
				MouseMode = Mode.Resize;
				
				_selectedControls.Clear();
				_selectedControls.Add(((ILiveFormControl)_rezisingControl[0]).Name, (ILiveFormControl)_rezisingControl[0]);
				Debug.WriteLine(_selectedControls.Count + " selected controls");

				
			} else {
				// A right press prepares the context menu. A left press outside the selection
				// without Ctrl clears the selection, while a press on an already selected control
				// keeps it, so a group can be dragged.
				if (e.Button == MouseButtons.Right) {
					MouseMode = Mode.ShowContextMenu;
					_mouseDownOnControl = _controlPanel.MouseOverControl(e.Location);
				} else {
					MouseMode = Mode.Select;
					if (ModifierKeys != Keys.Control
					    && ModifierKeys != Keys.ControlKey
					    && (c == null || !_selectedControls.ContainsKey(c.Name))) {
						_selectedControls.Clear();
						Debug.WriteLine(_selectedControls.Count + " selected controls");
					}
				}
			}
		}
		
		/// <summary>
		/// Commits what the current mode was doing, unless a subscriber cancels the release. It
		/// then refreshes the snapshot, clears the rubber band and sets the mode to None.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			LFMouseEventArgs lfe = new LFMouseEventArgs(e);
			_watch.Stop();
			base.OnMouseUp(lfe);
			
			if (lfe.Cancel) {
				MouseMode = Mode.None;
				return;
			}
			
			ILiveFormControl c = _controlPanel.MouseOverControl(e.Location);
			
			if (MouseMode == Mode.PlaceControl) {
				//place control at e.Location
					Point point;
					// An empty frame means a plain click: the control goes to the click point and
					// keeps its own size. A drag from (40,30) to (140,90) places it at (40,30)
					// with size 100x60.
					if (_selectionFrame.Location == default(Point)) point = e.Location;
					else point = _selectionFrame.Location;
					PlaceControls(point,_selectionFrame.Size);
				
			} else if (MouseMode == Mode.Selectionframe) {
				//add selected and remove selected twice
				foreach (ILiveFormControl element in _selectionFrameSelectedControls.Values) {
					// Works as an exclusive or: framed controls not yet selected are added, and
					// already selected ones are removed.
					if (!_selectedControls.ContainsKey(element.Name)) _selectedControls.Add(element.Name,element);
					else _selectedControls.Remove(element.Name);
				}
				Debug.WriteLine(_selectedControls.Count + " selected controls");
				
			} else if (MouseMode == Mode.Select && c != null) {
				// With Ctrl a click toggles the control; without Ctrl it becomes the only
				// selection.
				if (_selectedControls.ContainsKey(c.Name)
				    && (ModifierKeys == Keys.ControlKey || ModifierKeys == Keys.Control))
					_selectedControls.Remove(c.Name);
				else if (ModifierKeys == Keys.ControlKey || ModifierKeys == Keys.Control)
					_selectedControls.Add(c.Name,c);
				else if (ModifierKeys != Keys.ControlKey && ModifierKeys != Keys.Control) {
					_selectedControls.Clear();
					_selectedControls.Add(c.Name,c);
				}
				Debug.WriteLine(_selectedControls.Count + " selected controls");
				
			} else if (MouseMode == Mode.CopySize && c != null) {
				// Each selected control takes the width and height of the clicked control.
				foreach (ILiveFormControl element in _selectedControls.Values) {
					element.Width = c.Width;
					element.Height = c.Height;
				}

			} else if (MouseMode == Mode.ShowContextMenu && e.Button == MouseButtons.Right && c == _mouseDownOnControl) {
				if (c == null) {					
					_sendToBackToolStripMenuItem.Visible = false;
					_sendToFrontToolStripMenuItem.Visible = false;
					_moveOneLayerUpToolStripMenuItem.Visible = false;
					_moveOneLayerDownToolStripMenuItem.Visible = false;
					_toolStripSeparator3.Visible = false;
					_cMsMouseMenu.Tag = new object[] { _controlPanel };
					_selectedControls.Clear();
				} else {
					// Right-clicking an unselected control makes it the only selection;
					// right-clicking a selected one keeps the whole group.
					if (!_selectedControls.ContainsKey(c.Name)) {
						_selectedControls.Clear();
						_selectedControls.Add(c.Name,c);
					}
					
					object[] controls = new object[_selectedControls.Count];
					int x = 0;
					foreach (ILiveFormControl control in _selectedControls.Values) controls[x++] = control;
					_cMsMouseMenu.Tag = controls;
					
					_sendToBackToolStripMenuItem.Visible = true;
					_sendToFrontToolStripMenuItem.Visible = true;
					_moveOneLayerUpToolStripMenuItem.Visible = true;
					_moveOneLayerDownToolStripMenuItem.Visible = true;
					_toolStripSeparator3.Visible = true;
				}
				
				// ContextMenuStrip.Show expects screen coordinates.
				Point pos = PointToScreen(e.Location);
				_cMsMouseMenu.Show(pos);
			}
			
			// Runs after each release that is not canceled, so the snapshot reflects the committed
			// changes.
			UpdateBackground();
			_selectionFrame = default(Rectangle);
			_selectionFrameSelectedControls.Clear();
			Invalidate();
			_watch.Reset();
			MouseMode = Mode.None;
		}


		protected override void OnKeyDown(KeyEventArgs e)
		{
			LFKeyEventArgs lfe = new LFKeyEventArgs(e);
			base.OnKeyDown(lfe);
			
			if (lfe.Cancel) {
				MouseMode = Mode.None;
				return;
			}
			
			// Only a bare Ctrl modifier counts, so for example Ctrl+Shift+C is ignored. Ctrl+V
			// pastes at the current cursor position.
			if (e.Modifiers == Keys.Control || e.Modifiers == Keys.ControlKey) {
				if (e.KeyCode == Keys.C) Copy();
				else if (e.KeyCode == Keys.V) Paste(PointToClient(Cursor.Position));
				else if (e.KeyCode == Keys.X) Cut();
				else if (e.KeyCode == Keys.P) {
					// Ctrl+P targets the selection, or the panel itself when nothing is selected,
					// in the same Tag format that the context menu uses.
					if (_selectedControls.Count != 0) {
					
						object[] controls = new object[_selectedControls.Count];
						int x = 0;
						foreach (ILiveFormControl control in _selectedControls.Values) {
							controls[x++] = control;
						}
						_cMsMouseMenu.Tag = controls;
						
					} else {
						_cMsMouseMenu.Tag = new object[] { _controlPanel };
					}
					
					PropertiesToolStripMenuItemClick(this, EventArgs.Empty);
				}
				
			} else if (e.KeyCode == Keys.Delete) {
				DeleteControls();
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// The snapshot must match the new size before the base class raises layout and resize
			// handling.
			UpdateBackground();
			base.OnSizeChanged(e);
		}		
		
		#endregion

		#region ----------------------------------------------------->	ControlHandling
		private void Cut()
		{
			// The controls themselves stay in _controlsToPlace after they are removed from the
			// panel, so a later paste re-adds the same instances. The event is raised while they
			// are still on the panel.
			_controlsToPlace.Clear();
			foreach (ILiveFormControl control in _selectedControls.Values) {
				_controlsToPlace.Add(control.Name, control);
			}
			OnControlClipboardChanged(new ControlClipboardChangedEventArgs(EControlClipboardChangedType.Cuted, new List<string>(_controlsToPlace.Keys), null));
			foreach (ILiveFormControl control in _selectedControls.Values) {
				_controlPanel.Controls.RemoveByKey(control.Name);
			}
			_selectedControls.Clear();
			UpdateBackground();
			Invalidate();
		}

		private void Copy()
		{
			_controlsToPlace.Clear();
			// CopyControls returns a fresh dictionary of new controls. The event carries both the
			// source names and the new names.
			_controlsToPlace = ControlHandler.CopyControls(_selectedControls);
			OnControlClipboardChanged(new ControlClipboardChangedEventArgs(EControlClipboardChangedType.Copied, new List<string>(_selectedControls.Keys), new List<string>(_controlsToPlace.Keys)));
		}

		private void Paste(Point position)
		{
			// default(Size) makes PlaceControls keep each control's size and its layout relative
			// to the others.
			PlaceControls(position, default(Size));
			OnControlClipboardChanged(new ControlClipboardChangedEventArgs(EControlClipboardChangedType.Clear, null, null));
		}
		
		public void CreateControl(string guid)
		{
			// Queues one control from ControlHandler and waits in PlaceControl mode; the next
			// click or drag, handled in OnMouseUp, places it.
			ILiveFormControl control = ControlHandler.CreateControl(guid);
			
			
			_controlsToPlace.Clear();
			_controlsToPlace.Add(control.Name, control);
			OnControlClipboardChanged(new ControlClipboardChangedEventArgs(EControlClipboardChangedType.Clear, null, null));
			
			MouseMode = Mode.PlaceControl;
		}
		
		/// <summary>
		/// places controls to the controlpanel
		/// </summary>
		/// <param name="xy">point where a controll will be placed</param>
		/// <param name="size">size of controlls that where placed</param>
		private void PlaceControls(Point xy,Size size)
		{
			if (_controlsToPlace.Count != 0) {
				ILiveFormControl control;
				// A paste, a click without dragging, or several controls keep their sizes and
				// relative layout; only a single control placed with a dragged frame takes that
				// frame's size.
				if (size == default(Size) || _controlsToPlace.Count > 1) {
					control = null;
					// The anchor is the first control, replaced only by one that is both further
					// left and further up. For an anchor at (50,40), another control at (80,60)
					// and xy (200,100), the other control goes to (230,120) and the anchor to
					// (200,100).
					foreach (ILiveFormControl c in _controlsToPlace.Values) {
						if (control == null) control = c;
						else if (control.Location.X > c.Location.X && control.Location.Y > c.Location.Y) control = c;
					}
					
					foreach (ILiveFormControl c in _controlsToPlace.Values) {
						if (c.Name != control.Name) {
							c.Location = new Point(c.Location.X - control.Location.X + xy.X,
							                         c.Location.Y - control.Location.Y + xy.Y);
							
							_controlPanel.Controls.Add((Control)c);
						}
					}
					
					if (control != null) {
						control.Location = new Point(xy.X,xy.Y);
						_controlPanel.Controls.Add((Control)control);
					}
					
				} else {
					foreach (ILiveFormControl c in _controlsToPlace.Values) {
						c.Size = size;
						c.Location = new Point(xy.X,xy.Y);
						
						_controlPanel.Controls.Add((Control)c);
					}					
				}

				// The placed controls become the selection, so they can be moved at once and
				// snapping acts on them.
				MouseMode = Mode.Select;
				_selectedControls.Clear();
				
				foreach (ILiveFormControl c in _controlsToPlace.Values) {
					_selectedControls.Add(c.Name,c);
				}
				Debug.WriteLine(_selectedControls.Count + " selected controls");

				if (SnapOnGrid) AlignOnGrid();
				_controlsToPlace.Clear();
				UpdateBackground();
				Invalidate();
				
			} else {
				// With nothing queued, the mode still leaves PlaceControl.
				MouseMode = Mode.Select;
			}
		}


		/// <summary>
		/// deletes the selected controls from the controlpannel
		/// </summary>
		public void DeleteControls()
		{
			// RemoveByKey matches on Control.Name, so each control's Name must be the same as its
			// key here.
			foreach (ILiveFormControl control in _selectedControls.Values) {
				_controlPanel.Controls.RemoveByKey(control.Name);
			}
			
			_selectedControls.Clear();
			UpdateBackground();
			Invalidate();
		}
			
		#endregion

		#region ----------------------------------------------------->	MouseModeHandling
		private void ReziseControl(Point mouseXy)
		{
			// These are the deltas since the last resize step, not since the press, because
			// _mouseDownPos is moved at the end.
			int width = mouseXy.X - _mouseDownPos.X;
			int height = mouseXy.Y - _mouseDownPos.Y;
			
			// Edge codes are bit sums, 1 right, 2 left, 4 up and 8 down, so 5, 6, 9 and 10 are the
			// corners; SetMouseCursor uses the same codes.
			int edge = (int)_rezisingControl[1];
			ILiveFormControl rezisingControl = (ILiveFormControl)_rezisingControl[0];
			Point position = default(Point);
			
			if (rezisingControl == null) return;
			
			//keep aspect ratio
			if (rezisingControl.KeepAspectRatio) {
				// With KeepAspectRatio, width and height are given equal deltas. Right-down with
				// dx 10 and dy 4 gives 10 and 10; right-up with dx 10 and dy -4 sets the height
				// delta to -10, so the top rises by 10 as the width grows by 10.
				if (edge == 9) {//right down
					if (width.CompareTo(height) > 0) height = width;
					else width = height;
					
				} else if (edge == 6) {//left up
					if (width.CompareTo(height) < 0) height = width;
					else width = height;
					
				} else if (edge == 5) {//right up *-1
					if (width * -1 < height) {
						height = width * -1;
					} else {
						width = height * -1;
					}
					
				} else if (edge == 10) {//left down *-1
					if (height * -1 < width) {
						width = height * -1;
					} else {
						height = width * -1;
					}
				}
			}

			// Once a vertical bit is found it is subtracted, so the remainder tests only the
			// horizontal bits.
			if (edge - 8 >= 0) {//down
				edge -= 8;
				position.Y = rezisingControl.Location.Y;
				rezisingControl.Height = rezisingControl.Height + height;
				mouseXy.Y = rezisingControl.Bottom;
				
			} else if (edge - 4 >= 0) {//up
				edge -= 4;
				// Shrinking from the top is clamped to MinimumSize while the bottom stays put.
				// With top 100, height 50, minimum 20 and dy 40, 50-40=10 is below 20, so the top
				// goes to 130 and the height to 20.
				if (rezisingControl.Height - height > rezisingControl.MinimumSize.Height) {
					position.Y = rezisingControl.Location.Y + height;
					rezisingControl.Height = rezisingControl.Height - height;
				} else {
					position.Y = rezisingControl.Location.Y + rezisingControl.Height - rezisingControl.MinimumSize.Height;
					rezisingControl.Height = rezisingControl.MinimumSize.Height;
				}
				// The stored mouse point moves to the edge that was actually reached, so the next
				// delta is measured from the real edge even after a clamp.
				mouseXy.Y = position.Y;
				
			} else {
				position.Y = rezisingControl.Location.Y;
			}
			
			if (edge - 2 >= 0) {//left
				if (rezisingControl.Width - width > rezisingControl.MinimumSize.Width) {
					position.X = rezisingControl.Location.X + width;
					rezisingControl.Width = rezisingControl.Width - width;
				} else {
					position.X = rezisingControl.Location.X + rezisingControl.Width - rezisingControl.MinimumSize.Width;
					rezisingControl.Width = rezisingControl.MinimumSize.Width;
				}
				mouseXy.X = position.X;
				
			} else if (edge - 1 >= 0) {//right
				position.X = rezisingControl.Location.X;
				rezisingControl.Width = rezisingControl.Width + width;
				mouseXy.X = rezisingControl.Right;
				
			} else {
				position.X = rezisingControl.Location.X;
			}
			
			rezisingControl.Location = position;

			// Makes the next mouse move a delta from this step.
			_mouseDownPos = mouseXy;
			UpdateBackground();
		}


		/// <summary>
		/// Shifts every selected control by the delta since _mouseDownPos. The delta is first
		/// clamped so that no control goes above or left of 0: a control at Top 5 moved by -12 gets
		/// -5, and the cursor is warped to match.
		/// </summary>
		private void MoveControls(Point mouseXy)
		{						
			Point point = default(Point);
			Control lastControl = null;
			bool changedMouse = false;
			
			int movex = mouseXy.X - _mouseDownPos.X;
			int movey = mouseXy.Y - _mouseDownPos.Y;
			
			foreach (ILiveFormControl control in _selectedControls.Values) {
				if (control.Top + movey < 0) {
					movey = control.Top * -1;
					mouseXy.Y = _mouseDownPos.Y + movey;
					changedMouse = true;
				}
				
				if (control.Left + movex < 0) {
					movex = control.Left * -1;
					mouseXy.X = _mouseDownPos.X + movex;
					changedMouse = true;
				}
			}
			if (changedMouse) Cursor.Position = PointToScreen(mouseXy);
			
			// Layout is suspended while all controls move and is resumed once.
			_controlPanel.SuspendLayout();
			
			foreach (ILiveFormControl element in _selectedControls.Values) {
				point = element.Location;
				lastControl = (Control)element;
				
				element.Top = element.Top + movey;
				element.Left = element.Left + movex;
			}
			_controlPanel.ResumeLayout(true);

			// With snapping, _mouseDownPos advances only when snapping actually moved the last
			// control, so small moves add up until they cross half a grid step. Without snapping
			// it follows every move.
			if (SnapOnGrid) {
				AlignOnGrid();
				if (lastControl != null && point != lastControl.Location) {
					_mouseDownPos = AlignOnGrid(mouseXy);
				}
			} else _mouseDownPos = mouseXy;
			
			// Parent must be a LiveFormPanel, and it is notified once for each moved control.
			foreach (ILiveFormControl element in _selectedControls.Values)
				((LiveFormPanel)Parent).OnControlMoved(element);
			// This Refresh also rebuilds the snapshot through the override at the end of the
			// class.
			Refresh();
		}

		/// <summary>
		/// Maps an edge code to the matching resize cursor, or the default cursor, and sets
		/// MouseMode to Resize or Select from the result; hovering is how Resize mode is entered.
		/// </summary>
		private void SetMouseCursor(int value)
		{
			Cursor resizeCursor;
			
			switch (value) {
				case 1:
					resizeCursor = Cursors.SizeWE;
					break;
					
				case 2:
					resizeCursor = Cursors.SizeWE;
					break;
					
				case 4:
					resizeCursor = Cursors.SizeNS;
					break;
					
				case 8:
					resizeCursor = Cursors.SizeNS;
					break;
					
				case 6:
					resizeCursor = Cursors.SizeNWSE;
					break;
					
				case 9:
					resizeCursor = Cursors.SizeNWSE;
					break;
					
				case 5:
					resizeCursor = Cursors.SizeNESW;
					break;
					
				case 10:
					resizeCursor = Cursors.SizeNESW;
					break;
					
				default:
					resizeCursor = Cursors.Default;
					break;
			}
			if (Cursor.Current != resizeCursor) Cursor.Current = resizeCursor;
			if (Cursor.Current != Cursors.Default) MouseMode = Mode.Resize;
			else MouseMode = Mode.Select;
		}

		private void SelectControls(MouseEventArgs e)
		{
			// Rebuilt from scratch on each drag step, so controls that leave the band drop out of
			// the preview.
			_selectionFrameSelectedControls.Clear();
			DrawSelectionFrame(e);
			GetSelectedControls();
			
			Invalidate();
		}

		private void DrawSelectionFrame(MouseEventArgs e)
		{
			// Turns the press point and the current point into a rectangle of non-negative size: a
			// press at (50,80) with the cursor at (20,100) gives location (20,80) and size 30x20.
			Point point = default(Point);
			Size size = default(Size);
			
			if (_mouseDownPos.X <= e.X) {
				point.X = _mouseDownPos.X;
				size.Width = e.X - _mouseDownPos.X;
			} else {
				point.X = e.X;
				size.Width = _mouseDownPos.X - e.X;
			}
			
			if (_mouseDownPos.Y <= e.Y) {
				point.Y = _mouseDownPos.Y;
				size.Height = e.Y - _mouseDownPos.Y;
			} else {
				point.Y = e.Y;
				size.Height = _mouseDownPos.Y - e.Y;
			}
			
			_selectionFrame = new Rectangle(point,size);
		}

		private void GetSelectedControls()
		{
			// Every child of the control panel must implement ILiveFormControl, because the
			// foreach casts each one.
			foreach (ILiveFormControl control in _controlPanel.Controls) {
				if (control.Bounds.IntersectsWith(_selectionFrame)) {
					if (!_selectionFrameSelectedControls.ContainsKey(control.Name))
						_selectionFrameSelectedControls.Add(control.Name,control);
				}
			}
		}
		#endregion

		#region ----------------------------------------------->	background
		/// <summary>
		/// Rounds each selected control's Top and Left to the nearest grid multiple, and a
		/// remainder of exactly half rounds down: with grid 10, 14 and 15 go to 10 and 16 goes to
		/// 20. A grid size of 0 skips the rounding and so avoids a division by zero.
		/// </summary>
		public void AlignOnGrid()
		{
			foreach (ILiveFormControl control in _selectedControls.Values) {
				int gridSize = (int)_controlPanel.getParameter("Gridsize");
				if (gridSize != 0) {
					int middlePoint = gridSize / 2;
					int cutDifferenceY = control.Top % gridSize;
					if (cutDifferenceY <= middlePoint) control.Top = control.Top - cutDifferenceY;
					else control.Top = control.Top - cutDifferenceY + gridSize;
					
					int cutDifferenceX = control.Left % gridSize;
					if (cutDifferenceX <= middlePoint) control.Left = control.Left - cutDifferenceX;
					else control.Left = control.Left - cutDifferenceX + gridSize;
				}
			}
			UpdateBackground();
			Invalidate();
		}
		
		/// <summary>
		/// Applies the same rounding to a point and returns the result; the argument is a struct
		/// copy.
		/// </summary>
		public Point AlignOnGrid(Point mouseXy)
		{
			int gridSize = (int)_controlPanel.getParameter("Gridsize");
			if (gridSize != 0) {
				int middlePoint = gridSize / 2;
				int cutDifferenceX = mouseXy.X % gridSize;
				if (cutDifferenceX <= middlePoint) mouseXy.X = mouseXy.X - cutDifferenceX;
				else mouseXy.X = mouseXy.X - cutDifferenceX + gridSize;
				
				cutDifferenceX = mouseXy.Y % gridSize;
				if (cutDifferenceX <= middlePoint) mouseXy.Y = mouseXy.Y - cutDifferenceX;
				else mouseXy.Y = mouseXy.Y - cutDifferenceX + gridSize;
			}
			return mouseXy;
		}

		/// <summary>
		/// Replaces the snapshot with a fresh DrawToBitmap of the control panel, after disposing
		/// the old bitmap. A zero width or height keeps the old snapshot, because a Bitmap cannot
		/// have a zero dimension.
		/// </summary>
		public void UpdateBackground()
		{
			
			if (_controlPanel != null) {
				int PanelWidth = _controlPanel.Width;
				int PanelHeight = _controlPanel.Height;
				
				if (PanelWidth != 0 && PanelHeight != 0) {
					if (_backgroundBitmap != null) _backgroundBitmap.Dispose();
					_backgroundBitmap = new Bitmap(PanelWidth, PanelHeight);
					_controlPanel.DrawToBitmap(_backgroundBitmap, new Rectangle(0, 0, PanelWidth, PanelHeight));
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Restores the child order and closes the property window on every call. When disposing,
		/// it also releases the menu and bitmap and ends the layout suspension begun in the
		/// constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			ReverseControlOrder();
			
			if (_myPropertyForm != null) {//close propertwindow
				_myPropertyForm.Close();
				_myPropertyForm.Dispose();
			}
			if (disposing) {
				if (components != null) components.Dispose();
				if (_backgroundBitmap != null) _backgroundBitmap.Dispose();
				_controlPanel.ResumeLayout();
			}

			base.Dispose(disposing);
		}

		public enum Mode
		{
			Select, Selectionframe, Move, Resize, CopySize, PlaceControl, ShowContextMenu, None
		}
		
		#region ----------------------------------------------------->	MenuHandling
		/// <summary>
		/// Builds the context menu. VisibleChanged updates which items are enabled each time the
		/// menu is shown or hidden.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			this._propertiesToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._toolStripSeparator2 = new global::System.Windows.Forms.ToolStripSeparator();
			this._copyToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._cutToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._pasteToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._toolStripSeparator3 = new global::System.Windows.Forms.ToolStripSeparator();
			this._sendToFrontToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._sendToBackToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._moveOneLayerUpToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._moveOneLayerDownToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._cMsMouseMenu = new global::System.Windows.Forms.ContextMenuStrip(this.components);
			this._deleteStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
			this._cMsMouseMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertiesToolStripMenuItem
			// 
			this._propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
			this._propertiesToolStripMenuItem.ShortcutKeys = ((global::System.Windows.Forms.Keys)((global::System.Windows.Forms.Keys.Control | global::System.Windows.Forms.Keys.P)));
			this._propertiesToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._propertiesToolStripMenuItem.Text = "Properties";
			this._propertiesToolStripMenuItem.Click += new global::System.EventHandler(this.PropertiesToolStripMenuItemClick);
			// 
			// toolStripSeparator2
			// 
			this._toolStripSeparator2.Name = "toolStripSeparator2";
			this._toolStripSeparator2.Size = new global::System.Drawing.Size(178, 6);
			// 
			// copyToolStripMenuItem
			// 
			this._copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this._copyToolStripMenuItem.ShortcutKeys = ((global::System.Windows.Forms.Keys)((global::System.Windows.Forms.Keys.Control | global::System.Windows.Forms.Keys.C)));
			this._copyToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._copyToolStripMenuItem.Text = "Copy";
			this._copyToolStripMenuItem.Click += new global::System.EventHandler(this.CopyToolStripMenuItemClick);
			// 
			// cutToolStripMenuItem
			// 
			this._cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			this._cutToolStripMenuItem.ShortcutKeys = ((global::System.Windows.Forms.Keys)((global::System.Windows.Forms.Keys.Control | global::System.Windows.Forms.Keys.X)));
			this._cutToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._cutToolStripMenuItem.Text = "Cut";
			this._cutToolStripMenuItem.Click += new global::System.EventHandler(this.CutToolStripMenuItemClick);
			// 
			// pasteToolStripMenuItem
			// 
			this._pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this._pasteToolStripMenuItem.ShortcutKeys = ((global::System.Windows.Forms.Keys)((global::System.Windows.Forms.Keys.Control | global::System.Windows.Forms.Keys.V)));
			this._pasteToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._pasteToolStripMenuItem.Text = "Paste";
			this._pasteToolStripMenuItem.Click += new global::System.EventHandler(this.PasteToolStripMenuItemClick);
			// 
			// deleteStripMenuItem
			// 
			this._deleteStripMenuItem.Name = "deleteStripMenuItem";
			this._deleteStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._deleteStripMenuItem.Text = "Delete";
			this._deleteStripMenuItem.Click += new global::System.EventHandler(this.DeleteStripMenuItemClick);
			// 
			// toolStripSeparator3
			// 
			this._toolStripSeparator3.Name = "toolStripSeparator3";
			this._toolStripSeparator3.Size = new global::System.Drawing.Size(178, 6);
			// 
			// sendToFrontToolStripMenuItem
			// 
			this._sendToFrontToolStripMenuItem.Name = "sendToFrontToolStripMenuItem";
			this._sendToFrontToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._sendToFrontToolStripMenuItem.Text = "Send to foreground";
			this._sendToFrontToolStripMenuItem.Click += new global::System.EventHandler(this.BringToFrontToolStripMenuItemClick);
			// 
			// sendToBackToolStripMenuItem
			// 
			this._sendToBackToolStripMenuItem.Name = "sendToBackToolStripMenuItem";
			this._sendToBackToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._sendToBackToolStripMenuItem.Text = "Send to background";
			this._sendToBackToolStripMenuItem.Click += new global::System.EventHandler(this.SendToBackToolStripMenuItemClick);
			// 
			// moveOneLayerUpToolStripMenuItem
			// 
			this._moveOneLayerUpToolStripMenuItem.Name = "moveOneLayerUpToolStripMenuItem";
			this._moveOneLayerUpToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._moveOneLayerUpToolStripMenuItem.Text = "One layer up";
			this._moveOneLayerUpToolStripMenuItem.Click += new global::System.EventHandler(this.MoveOneLayerUpToolStripMenuItemClick);
			// 
			// moveOneLayerDownToolStripMenuItem
			// 
			this._moveOneLayerDownToolStripMenuItem.Name = "moveOneLayerDownToolStripMenuItem";
			this._moveOneLayerDownToolStripMenuItem.Size = new global::System.Drawing.Size(181, 22);
			this._moveOneLayerDownToolStripMenuItem.Text = "One layer down";
			this._moveOneLayerDownToolStripMenuItem.Click += new global::System.EventHandler(this.MoveOneLayerDownToolStripMenuItemClick);
			// 
			// cMsMouseMenu
			// 
			this._cMsMouseMenu.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] {
				this._cutToolStripMenuItem,
				this._copyToolStripMenuItem,
				this._pasteToolStripMenuItem,
				this._deleteStripMenuItem,
				this._toolStripSeparator3,
				this._sendToFrontToolStripMenuItem,
				this._sendToBackToolStripMenuItem,
				this._moveOneLayerUpToolStripMenuItem,
				this._moveOneLayerDownToolStripMenuItem,
				this._toolStripSeparator2,
				this._propertiesToolStripMenuItem});
			this._cMsMouseMenu.Name = "contextMenuStrip1";
			this._cMsMouseMenu.Size = new global::System.Drawing.Size(182, 214);
			this._cMsMouseMenu.VisibleChanged += new global::System.EventHandler(this.CMsMouseMenuVisibleChanged);
			this._cMsMouseMenu.ResumeLayout(false);
			// 
			// DesignPanel
			// 
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Opens a modal property window for the objects in the menu's Tag, which OnMouseUp or
		/// Ctrl+P set beforehand. Any earlier window is closed first, and the last closing position
		/// is reused.
		/// </summary>
		void PropertiesToolStripMenuItemClick(object sender, EventArgs e)
		{
			if (_myPropertyForm != null) {
				_myPropertyForm.Close();
				_myPropertyForm.Dispose();
			}
			_myPropertyForm = new propertyForm(this,(object[])_cMsMouseMenu.Tag);
			_myPropertyForm.FormClosing += new FormClosingEventHandler(this.MyPropertyFormFormClosing);
			if (_myPropertyFormPosition != default(Point)) _myPropertyForm.Position = _myPropertyFormPosition;
			_myPropertyForm.ShowDialog();
		}
		void MyPropertyFormFormClosing(object sender, FormClosingEventArgs e) {
			_myPropertyFormPosition = ((Form)sender).Location;
		}
		
		/// <summary>
		/// Copy and Cut need a selection; Paste needs queued controls.
		/// </summary>
		void CMsMouseMenuVisibleChanged(object sender, EventArgs e)
		{
			if (_selectedControls.Count > 0) {
				_copyToolStripMenuItem.Enabled = true;
				_cutToolStripMenuItem.Enabled = true;
			} else {
				_copyToolStripMenuItem.Enabled = false;
				_cutToolStripMenuItem.Enabled = false;
			}
			if (_controlsToPlace.Count > 0) _pasteToolStripMenuItem.Enabled = true;
			else _pasteToolStripMenuItem.Enabled = false;
		}
		
		void PasteToolStripMenuItemClick(object sender, System.EventArgs e)
		{
			// _mouseDownPos still holds the right-click press, so pasted controls land where the
			// menu was opened.
			Paste(_mouseDownPos);
		}
		void CutToolStripMenuItemClick(object sender, EventArgs e)
		{
			Cut();
		}
		void CopyToolStripMenuItemClick(object sender, EventArgs e)
		{
			Copy();
		}
		void DeleteStripMenuItemClick(object sender, EventArgs e)
		{
			DeleteControls();
		}
		void BringToFrontToolStripMenuItemClick(object sender, EventArgs e)
		{
			BringControlsToFront();
		}
		void MoveOneLayerUpToolStripMenuItemClick(object sender, EventArgs e)
		{
			MoveControlsOneLayerUp();
		}
		void MoveOneLayerDownToolStripMenuItemClick(object sender, EventArgs e)
		{
			MoveControlsOneLayerDown();
		}
		void SendToBackToolStripMenuItemClick(object sender, EventArgs e)
		{
			SendControlsToBack();
		}
		
		public void SendControlsToBack()
		{
			foreach (Control control in _selectedControls.Values) {
				_controlPanel.Controls.SetChildIndex(control,0);
			}
			// The stacking change becomes visible only after Refresh rebuilds the snapshot.
			Refresh();
		}

		public void BringControlsToFront()
		{
			foreach (Control control in _selectedControls.Values) {
				_controlPanel.Controls.SetChildIndex(control,_controlPanel.Controls.Count);
			}
			Refresh();
		}

		public void MoveControlsOneLayerDown()
		{
			foreach (Control control in _selectedControls.Values) {
				// The control at index 0 is already the lowest and stays there.
				_controlPanel.Controls.SetChildIndex(control,Math.Max(0,_controlPanel.Controls.GetChildIndex(control) - 1));
			}
			Refresh();
		}

		public void MoveControlsOneLayerUp()
		{
			foreach (Control control in _selectedControls.Values) {
				_controlPanel.Controls.SetChildIndex(control,_controlPanel.Controls.GetChildIndex(control) + 1);
			}
			Refresh();
		}
		#endregion
		
		/// <summary>
		/// Clears the children and adds them back in reverse order, with the panel's
		/// PauseControlEvents flag raised for the whole swap.
		/// </summary>
		public void ReverseControlOrder()
		{
			ArrayList revArr = new ArrayList();//reverse controlorder
			revArr.AddRange(_controlPanel.Controls);
			revArr.Reverse();
			
			_controlPanel.PauseControlEvents = true;
			_controlPanel.Controls.Clear();
			_controlPanel.Controls.AddRange((Control[])revArr.ToArray(typeof(Control)));
			_controlPanel.PauseControlEvents = false;
		}

		/// <summary>
		/// Rebuilds the snapshot before each repaint, so callers of Refresh get an up-to-date view.
		/// </summary>
		public override void Refresh()
		{
			UpdateBackground();
			base.Refresh();
		}
	}
}
