/*
 * Keeps freehand strokes as lists of points with a color and an id, drawn as connected 3-pixel
 * lines. A collection draws all of its strokes and finds or removes them by id.
 */
using System;
using System.Collections;
using System.Drawing;

namespace ZendaTia
{
	/// <summary>
	/// Stroke
	/// </summary>
	public class Stroke
	{
		const float penWidth = 3.0F;

		ArrayList points;
		Color color;
		int id;

		public Stroke()
		{
			points = new ArrayList();
		}

		public void Draw(Graphics graphics)
		{
			// A single point can't form a line, so strokes with fewer than two points draw
			// nothing.
			if (points.Count < 2)
			{
				return;
			}
			Point[] ptArray = new Point[points.Count];
			for (int i = 0; i < points.Count; i++)
			{
				ptArray[i] = (Point)points[i];
			}
			Pen pen = new Pen(color, penWidth);
			graphics.DrawLines(pen, ptArray);
		}

		/// <summary>
		/// Draws only the newest segment, so a stroke that is growing can be painted without
		/// redrawing all of it.
		/// </summary>
		public void DrawLast(Graphics graphics)
		{
			if (points.Count >= 2)
			{
				Pen pen = new Pen(color, penWidth);
				graphics.DrawLine(pen, (Point)points[points.Count - 2],
					(Point)points[points.Count - 1]);
			}
		}

		public Color Color
		{
			get { return color; }
			set { color = value; }
		}

		public int Id
		{
			get { return id; }
			set { id = value; }
		}// id

		public void Add(Point pt)
		{
			points.Add(pt);
		}
	}// Stroke

	/// <summary>
	/// CollectionOfStrokes
	/// </summary>
	public class CollectionOfStrokes
	{
		private ArrayList strokes;

		public CollectionOfStrokes()
		{
			strokes = new ArrayList();
		}

		public void Draw(Graphics graphics)
		{
			foreach (Stroke stk in strokes)
			{
				stk.Draw(graphics);
			}
		}

		public void Add(Stroke stroke)
		{
			strokes.Add(stroke);
		}

		/// <summary>
		/// Linear scan that returns the first stroke with a matching id, or -1; with duplicate ids,
		/// later strokes are found only after the earlier ones are removed.
		/// </summary>
		private int _IndexFromId(int id)
		{
			for (int i = 0; i < strokes.Count; ++i)
			{
				Stroke stroke = (Stroke)strokes[i];
				if (id == stroke.Id)
				{
					return i;
				}
			}
			return -1;
		}

		public Stroke Get(int id)
		{
			int i = _IndexFromId(id);
			if (i == -1)
			{
				return null;
			}
			return (Stroke)strokes[i];
		}

		public Stroke Remove(int id)
		{
			int i = _IndexFromId(id);
			if (i == -1)
			{
				return null;
			}
			Stroke stroke = (Stroke)strokes[i];
			strokes.RemoveAt(i);
			return stroke;
		}

		public void Clear()
		{
			strokes.Clear();
		}
	}// CollectionOfStrokes
}
