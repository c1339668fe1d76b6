using System;
using System.Collections.Generic;
using System.Text;

namespace DalviZo
{
    /// <summary>
    /// Equality compares X and Y exactly with ==. A NaN coordinate never compares equal, and 0.0
    /// equals -0.0.
    /// </summary>
    public struct XGPoint : IEquatable<XGPoint>
    {
        /// <summary>
        /// X
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XGPoint"/> struct.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public XGPoint(double x, double y) : this()
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(XGPoint other)
        {
            return this.X == other.X && this.Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            if (obj is XGPoint)
            {
                XGPoint tmp = (XGPoint)obj;
                return Equals(tmp);
            }
            return false;
        }

        public static bool operator ==(XGPoint x, XGPoint y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(XGPoint x, XGPoint y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // Every point hashes to 0. This agrees with Equals, but hashed collections must call
            // Equals against every stored point.
            return 0;
        }

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal separator: new XGPoint(1.5, 2) prints
            // "(1.5,2)" under any culture.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0},{1})", X, Y);
        }
    }

    /// <summary>
    /// Segment from Start to End. Equality is ordered: [(0,0),(1,1)] and [(1,1),(0,0)] are unequal.
    /// </summary>
    public struct XGLseg : IEquatable<XGLseg>
    {
        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>The start.</value>
        public XGPoint Start
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        /// <value>The end.</value>
        public XGPoint End
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XGLseg"/> struct.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public XGLseg(XGPoint start, XGPoint end)
            : this()
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XGLseg"/> struct.
        /// </summary>
        /// <param name="startx">The startx.</param>
        /// <param name="starty">The starty.</param>
        /// <param name="endx">The endx.</param>
        /// <param name="endy">The endy.</param>
        public XGLseg(double startx, double starty, double endx, double endy)
            : this()
        {
            this.Start = new XGPoint(startx, starty);
            this.End = new XGPoint(endx, endy);
        }

        public override string ToString()
        {
            // A segment from (0,0) to (1,1) prints "[(0,0),(1,1)]".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0},{1}]", this.Start, this.End);
        }

        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(XGLseg other)
        {
            return this.Start == other.Start && this.End == other.End;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj is XGLseg)
            {
                XGLseg tmp = (XGLseg)obj;
                return Equals(tmp);
            }
            return false;
        }

        public static bool operator ==(XGLseg x, XGLseg y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(XGLseg x, XGLseg y)
        {
            return !(x == y);
        }
    }

    /// <summary>
    /// A struct that wraps a List reference, so copies of a path share the same points, and a
    /// change through one copy shows in all. default(XGPath) has no list, so its list members throw
    /// NullReferenceException.
    /// </summary>
    public struct XGPath : IList<XGPoint>, IEquatable<XGPath>
    {
        private readonly List<XGPoint> _points;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="XGPath"/> is open.
        /// </summary>
        /// <value><c>true</c> if open; otherwise, <c>false</c>.</value>
        public bool Open
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the element at the specified index (implementation of <see cref="IList{T}"/>).
        /// </summary>
        /// <value></value>
        public XGPoint this[int index]
        {
            get { return this._points[index]; }
            set { this._points[index] = value; }
        }

        /// <summary>
        /// Gets the current capacity of the <see cref="XGPath">path</see>.
        /// </summary>
        /// <value>The capacity.</value>
        public int Capacity
        {
            get { return this._points.Capacity; }
        }

        /// <summary>
        /// Gets the number of points in the <see cref="XGPath">path</see> (implementation of <see cref="ICollection{T}"/>).
        /// </summary>
        /// <value></value>
        public int Count
        {
            get { return this._points.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="XGPath"/> is read-only (implementation of <see cref="ICollection{T}"/>).
        /// </summary>
        /// <value>Always <c>false</c>.</value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public XGPath(IEnumerable<XGPoint> points, bool open)
            : this()
        {
            // The points are copied into a new list. Later changes to the source sequence do not
            // reach the path.
            this._points = new List<XGPoint>(points);
            this.Open = open;
        }

        public XGPath(IEnumerable<XGPoint> points)
            : this(points, false) { }

        /// <summary>
        /// XGPath(a, b, c) builds a closed path from the listed points.
        /// </summary>
        public XGPath(params XGPoint[] points)
            : this((IEnumerable<XGPoint>)points, false) { }

        public XGPath(bool open)
            : this()
        {
            this._points = new List<XGPoint>();
            this.Open = open;
        }

        public XGPath(int capacity, bool open)
            : this()
        {
            // Capacity only reserves space; Count still starts at 0.
            this._points = new List<XGPoint>(capacity);
            this.Open = open;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XGPath"/> class.
        /// </summary>
        /// <param name="capacity">The capacity.</param>
        public XGPath(int capacity)
            : this(capacity, false)
        {

        }

        public int IndexOf(XGPoint item)
        {
            return this._points.IndexOf(item);
        }

        public void Insert(int index, XGPoint item)
        {
            this._points.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            this._points.RemoveAt(index);
        }

        public void Add(XGPoint item)
        {
            this._points.Add(item);
        }

        public void Clear()
        {
            this._points.Clear();
        }

        public bool Contains(XGPoint item)
        {
            return this._points.Contains(item);
        }

        public void CopyTo(XGPoint[] array, int arrayIndex)
        {
            this._points.CopyTo(array, arrayIndex);
        }

        public bool Remove(XGPoint item)
        {
            return this._points.Remove(item);
        }

        public IEnumerator<XGPoint> GetEnumerator()
        {
            return this._points.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(XGPath other)
        {
            // Open flag and count are compared first, then the points in order. The same points in
            // another order, or open against closed, compare unequal.
            if (this.Open != other.Open || this.Count != other.Count)
            {
                return false;
            }
            // Copies of one path share a list, so comparing them returns here without the loop.
            if (this._points == other._points)
            {
                return true;
            }
            for (int i = 0; i != this.Count; i++)
            {
                if (this[i] != other[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj is XGPath)
            {
                XGPath tmp = (XGPath)obj;
                return Equals(tmp);
            }
            return false;
        }

        public static bool operator ==(XGPath x, XGPath y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(XGPath x, XGPath y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // Constant hash, consistent with Equals. Paths in a hashed collection are told apart
            // only by Equals.
            return 0;
        }

        public override string ToString()
        {
            StringBuilder tmp = new StringBuilder();
            // Open paths use square brackets and closed ones parentheses. An open path (0,0),(1,1)
            // prints "[(0,0),(1,1)]", and an empty closed path prints "()".
            tmp.Append(this.Open ? '[' : '(');
            for (int i = 0; i < this._points.Count; i++)
            {
                XGPoint p = this._points[i];
                tmp.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "({0},{1})", p.X, p.Y);
                if (i < this._points.Count - 1)
                {
                    tmp.Append(",");
                }
            }
            tmp.Append(this.Open ? ']' : ')');

            return tmp.ToString();
        }
    }

    /// <summary>
    /// Line A*x + B*y + C = 0, written "{A,B,C}".
    /// </summary>
    public struct XGLine
    {
        public double A { get; set; }

        public double B { get; set; }

        public double C { get; set; }

        public XGLine(double a, double b, double c)
            : this()
        {
            this.A = a;
            this.B = b;
            this.C = c;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{{0},{1},{2}}}", this.A, this.B, this.C);
        }
    }

    /// <summary>
    /// Box between two opposite corners, written "(x1,y1),(x2,y2)".
    /// </summary>
    public struct XGBox
    {
        public XGPoint UpperRight { get; set; }

        public XGPoint LowerLeft { get; set; }

        public XGBox(XGPoint upperRight, XGPoint lowerLeft)
            : this()
        {
            this.UpperRight = upperRight;
            this.LowerLeft = lowerLeft;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", this.UpperRight, this.LowerLeft);
        }
    }

    /// <summary>
    /// Closed figure through its points, written "((x1,y1),...)".
    /// </summary>
    public struct XGPolygon
    {
        private readonly List<XGPoint> _points;

        public XGPolygon(IEnumerable<XGPoint> points)
            : this()
        {
            this._points = new List<XGPoint>(points);
        }

        public IList<XGPoint> Points
        {
            get { return this._points; }
        }

        public override string ToString()
        {
            StringBuilder tmp = new StringBuilder("(");
            for (int i = 0; i < this._points.Count; i++)
            {
                if (i > 0)
                {
                    tmp.Append(",");
                }
                tmp.Append(this._points[i].ToString());
            }
            tmp.Append(")");
            return tmp.ToString();
        }
    }

    /// <summary>
    /// Circle of a center and a radius, written "&lt;(x,y),r&gt;".
    /// </summary>
    public struct XGCircle
    {
        public XGPoint Center { get; set; }

        public double Radius { get; set; }

        public XGCircle(XGPoint center, double radius)
            : this()
        {
            this.Center = center;
            this.Radius = radius;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "<{0},{1}>", this.Center, this.Radius);
        }
    }
}
