/*
 * Holds one board in four typed tables (outline points, nets, parts and pins), with pins tied to
 * nets and parts only through relations that enforce nothing. Readers fill the tables. The
 * row-returning lookups then give a detached new row rather than null when nothing matches, so
 * callers test RowState or IsNull on what they get. Normalize runs once the tables are filled: it
 * takes the bounds from GetBoardviewDimensions, mirrors pins, may turn pins and outline together,
 * and writes each part's Path, which GetPartByCoord later reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace BoardViewer
{
    /// <summary>
    /// The board as the readers leave it: outline points, nets, parts and pins (nails are pins
    /// with IsNail set).
    /// </summary>
    public class BoardDataSet : DataSet
    {
        /// <summary>
        /// Each table is made with the set and never replaced, since the properties are get-only;
        /// the constructor adds all four to Tables.
        /// </summary>
        public ContourDataTable Contour { get; } = new ContourDataTable();
        public NetsDataTable Nets { get; } = new NetsDataTable();
        public PartsDataTable Parts { get; } = new PartsDataTable();
        public PinsDataTable Pins { get; } = new PinsDataTable();

        public BoardDataSet()
        {
            DataSetName = "BoardDataSet";
            // The tables must join the set before the relations below, because a relation added to
            // this set may only link tables that belong to it.
            Tables.AddRange(new DataTable[] { Contour, Nets, Parts, Pins });
            // Readers give pins net ids that have no Nets row, so the relations carry no
            // constraints.
            Relations.Add(new DataRelation("Nets_Pins", Nets.Columns["Id"], Pins.Columns["NetId"], false));
            // Pins name their part by Parts.Id, the auto-increment column, not by Name, which is
            // the table's key.
            Relations.Add(new DataRelation("Parts_Pins", Parts.Columns["Id"], Pins.Columns["PartId"], false));
        }

        /// <summary>
        /// Options for Normalize: a side is mirrored only when its Invert flag is set, and its
        /// Direct value then picks the axes.
        /// </summary>
        public class NormalizeRules
        {
            /// <summary>
            /// Horizontal mirrors X only, Vertical mirrors Y only, and Both mirrors the two, as
            /// Normalize tests these values.
            /// </summary>
            public enum Direct
            {
                Horizontal,
                Vertical,
                Both
            }

            public bool InvertTopSide;
            public bool InvertBottomSide;
            public bool AutoDetectRotation;

            public Direct InvertTopDirect;
            public Direct InvertBottomDirect;
        }

        /// <summary>
        /// Goes through the Name primary key, so it follows the table's case sensitivity, which is
        /// off by default for DataSet tables; GetNetByName compares with == and is case-sensitive.
        /// A miss gives a row that stays out of the table until AddPartsRow adds it.
        /// </summary>
        public PartsRow GetPartByName(string name)
        {
            return Parts.FindByName(name) ?? Parts.NewPartsRow();
        }

        public int GetPartIdByName(string name)
        {
            var part = Parts.FindByName(name);
            // -1 stands for no such part; GetPinsByPartNamePinName compares it with pins' PartId.
            return part == null ? -1 : part.Id;
        }

        /// <summary>
        /// A linear scan: Nets has no key, so with repeated names the first row in table order
        /// wins.
        /// </summary>
        public NetsRow GetNetByName(string name)
        {
            foreach (NetsRow net in Nets.Rows)
            {
                // The IsNull test comes first because the Name getter casts the raw value, and a
                // DBNull name would throw InvalidCastException.
                if (!net.IsNull("Name") && net.Name == name) return net;
            }
            return Nets.NewNetsRow();
        }

        /// <summary>
        /// Returns the id of the named net. An unknown name is added under the next free id when
        /// add is true, and gives 0 otherwise.
        /// </summary>
        public int GetNetIdByName(string name, bool add)
        {
            var net = GetNetByName(name);
            if (net.RowState != DataRowState.Detached) return net.Id;
            // 0 is also the default of Pins.NetId, so it can be stored in a pin as it is.
            if (!add) return 0;

            // The new id is one above the largest in use and at least 1, and gaps are not reused:
            // ids 1, 4 and 2 give 5, and an empty table gives 1.
            var id = 1;
            foreach (NetsRow row in Nets.Rows)
            {
                id = Math.Max(id, row.Id + 1);
            }
            Nets.AddNetsRow(id, name);
            return id;
        }

        /// <summary>
        /// Matches on the pin's Name column, not Num, among pins of the named part; the first such
        /// pin in table order wins.
        /// </summary>
        public PinsRow GetPinsByPartNamePinName(string partName, string pinName)
        {
            var partId = GetPartIdByName(partName);
            foreach (PinsRow pin in Pins.Rows)
            {
                // PartId and Name are tested for null before they are read, since their getters
                // would throw on DBNull; an unknown part name gives partId -1 here.
                if (!pin.IsPartIdNull() && pin.PartId == partId && !pin.IsNull("Name") && pin.Name == pinName) return pin;
            }
            return Pins.NewPinsRow();
        }

        /// <summary>
        /// The bounds of the outline; the pins count too when withPins is set or when the board
        /// has no outline.
        /// </summary>
        public Boardview.Dimensions GetBoardviewDimensions(bool withPins)
        {
            var points = new List<Point>();
            foreach (ContourRow point in Contour.Rows)
            {
                points.Add(new Point(point.X, point.Y));
            }
            // With no outline the bounds come from pin centres alone; pin radii are not added.
            if (withPins || points.Count == 0)
            {
                foreach (PinsRow pin in Pins.Rows)
                {
                    points.Add(new Point(pin.X, pin.Y));
                }
            }

            var dimensions = new Boardview.Dimensions();
            // An empty board gives the Dimensions as constructed, with no field set here.
            if (points.Count == 0) return dimensions;

            dimensions.MinX = dimensions.MaxX = points[0].X;
            dimensions.MinY = dimensions.MaxY = points[0].Y;
            foreach (var point in points)
            {
                dimensions.MinX = Math.Min(dimensions.MinX, point.X);
                dimensions.MaxX = Math.Max(dimensions.MaxX, point.X);
                dimensions.MinY = Math.Min(dimensions.MinY, point.Y);
                dimensions.MaxY = Math.Max(dimensions.MaxY, point.Y);
            }
            // Width and Height are spans: points (10, 5) and (110, 45) give MinX 10, MaxX 110,
            // Width 100 and Height 40.
            dimensions.Width = dimensions.MaxX - dimensions.MinX;
            dimensions.Height = dimensions.MaxY - dimensions.MinY;
            return dimensions;
        }

        /// <summary>
        /// The pin of that side whose circle holds the point, the nearest where several do.
        /// </summary>
        public PinsRow GetPinByCoord(float x, float y, bool onTop)
        {
            // The hit test is inclusive (distance <= radius), and on equal distances the strict <
            // keeps the earlier pin.
            PinsRow found = null;
            double foundDistance = double.MaxValue;
            foreach (PinsRow pin in Pins.Rows)
            {
                // BothSide is not consulted, so a pin is found only on the side its OnTop names.
                if (pin.OnTop != onTop) continue;

                // The radius comes from Config, not from the pin's Radius column: with a PinRadius
                // of 5, a pin at (0, 0) is hit from (3, 4), distance 5, but not from (4, 4),
                // distance about 5.66.
                var radius = pin.IsNail ? Config.NailRadius : Config.PinRadius;
                var distance = Math.Sqrt(Math.Pow(pin.X - x, 2) + Math.Pow(pin.Y - y, 2));
                if (distance <= radius && distance < foundDistance)
                {
                    found = pin;
                    foundDistance = distance;
                }
            }
            return found ?? Pins.NewPinsRow();
        }

        /// <summary>
        /// A part of that side whose outline holds the point. Outlines are the rectangles that
        /// Normalize gives, so their bounds are enough.
        /// </summary>
        public PartsRow GetPartByCoord(float x, float y, bool onTop)
        {
            // The first part in table order whose box holds the point wins, not the nearest, so
            // overlapping outlines resolve to the earlier row.
            foreach (PartsRow part in Parts.Rows)
            {
                // A part without a Path, such as one that had no pins when Normalize ran, is never
                // hit.
                if (part.OnTop != onTop || part.IsNull("Path")) continue;

                // Path is an object column; anything but a PointF[] here makes this cast throw
                // InvalidCastException.
                var path = (PointF[])part.Path;
                // An empty array leaves the minima above the maxima, so no point can pass the test
                // below; edges count as inside.
                float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                foreach (var point in path)
                {
                    minX = Math.Min(minX, point.X);
                    maxX = Math.Max(maxX, point.X);
                    minY = Math.Min(minY, point.Y);
                    maxY = Math.Max(maxY, point.Y);
                }
                if (x >= minX && x <= maxX && y >= minY && y <= maxY) return part;
            }
            return Parts.NewPartsRow();
        }

        /// <summary>
        /// Mirrors the sides that the rules name about the board's centre, turns a board that is
        /// taller than wide a quarter turn when AutoDetectRotation is set, then gives each part
        /// with pins the rectangle around them as its outline.
        /// </summary>
        public void Normalize(NormalizeRules rules)
        {
            // Bounds are read once, before any change, from the outline (or from the pins when
            // there is none), and both the mirror and the turn use them. Only pins are mirrored;
            // the outline keeps its place.
            var sizes = GetBoardviewDimensions(false);

            foreach (PinsRow pin in Pins.Rows)
            {
                if (!(pin.OnTop ? rules.InvertTopSide : rules.InvertBottomSide)) continue;

                var direct = pin.OnTop ? rules.InvertTopDirect : rules.InvertBottomDirect;
                // Mirror about the centre: 2 * MinX + Width - x equals MinX + MaxX - x, so with
                // MinX 0 and Width 100 a pin at x 30 moves to 70.
                if (direct != NormalizeRules.Direct.Vertical)
                    pin.X = (sizes.MinX * 2) + sizes.Width - pin.X;
                if (direct != NormalizeRules.Direct.Horizontal)
                    pin.Y = (sizes.MinY * 2) + sizes.Height - pin.Y;
            }

            if (rules.AutoDetectRotation && sizes.Height > sizes.Width)
            {
                // (x, y) turns to (y + cx - cy, cx + cy - x) about the centre (cx, cy).
                var difference = ((sizes.MinX * 2) + sizes.Width - (sizes.MinY * 2) - sizes.Height) / 2;
                // Example: MinX 0, Width 40, MinY 0 and Height 100 give difference -30 and sum 70.
                // Corner (0, 0) goes to (-30, 70) and corner (40, 100) goes to (70, 30), so the
                // board is now 100 wide and 40 high. These values feed int properties, so the
                // halving is integer division and an odd total loses half a unit.
                var sum = ((sizes.MinX * 2) + sizes.Width + (sizes.MinY * 2) + sizes.Height) / 2;

                foreach (ContourRow point in Contour.Rows)
                {
                    // The old X is kept because X is overwritten before the new Y needs it; the
                    // same holds for pins below.
                    var x = point.X;
                    point.X = point.Y + difference;
                    point.Y = sum - x;
                }
                foreach (PinsRow pin in Pins.Rows)
                {
                    var x = pin.X;
                    pin.X = pin.Y + difference;
                    pin.Y = sum - x;
                }
            }

            // Maps part id to the union of its pins' squares; pins without a part are skipped.
            var bounds = new Dictionary<int, RectangleF>();
            foreach (PinsRow pin in Pins.Rows)
            {
                if (pin.IsPartIdNull()) continue;

                // Each pin adds a square of side 2 * PinRadius about its centre, nails included:
                // with PinRadius 2, pins at (0, 0) and (10, 0) give a box from (-2, -2) that is 14
                // wide and 4 high.
                var pinBounds = new RectangleF(pin.X - Config.PinRadius, pin.Y - Config.PinRadius, Config.PinRadius * 2, Config.PinRadius * 2);
                bounds[pin.PartId] = bounds.TryGetValue(pin.PartId, out var partBounds) ? RectangleF.Union(partBounds, pinBounds) : pinBounds;
            }
            foreach (PartsRow part in Parts.Rows)
            {
                // A part with no pins keeps whatever Path it had.
                if (!bounds.TryGetValue(part.Id, out var b)) continue;

                // Corners go left-top, right-top, right-bottom, left-bottom. The part's Rotation
                // is not applied, and GetPartByCoord relies on the result being this axis-aligned
                // box.
                part.Path = new[] { new PointF(b.Left, b.Top), new PointF(b.Right, b.Top), new PointF(b.Right, b.Bottom), new PointF(b.Left, b.Bottom) };
            }
        }

        public class ContourDataTable : DataTable
        {
            public ContourDataTable() : base("Contour")
            {
                Columns.Add("X", typeof(int));
                Columns.Add("Y", typeof(int));
                Columns.Add("Radius", typeof(short));
            }

            public ContourRow NewContourRow() => (ContourRow)NewRow();
            public void AddContourRow(ContourRow row) => Rows.Add(row);
            public void AddContourRow(int x, int y, short radius) => Rows.Add(x, y, radius);

            /// <summary>
            /// These two overrides make NewRow and Rows build ContourRow objects, so the casts in
            /// NewContourRow and in foreach loops over Rows hold; each table below does the same
            /// for its own row type.
            /// </summary>
            protected override Type GetRowType() => typeof(ContourRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ContourRow(builder);
        }

        public class NetsDataTable : DataTable
        {
            public NetsDataTable() : base("Nets")
            {
                // Id is neither a key nor auto-incremented; GetNetIdByName picks the ids when it
                // adds names.
                Columns.Add("Id", typeof(int));
                Columns.Add("Name", typeof(string));
            }

            public int Count => Rows.Count;

            public NetsRow NewNetsRow() => (NetsRow)NewRow();
            public void AddNetsRow(NetsRow row) => Rows.Add(row);
            public void AddNetsRow(int id, string name) => Rows.Add(id, name);

            protected override Type GetRowType() => typeof(NetsRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new NetsRow(builder);
        }

        public class PartsDataTable : DataTable
        {
            public PartsDataTable() : base("Parts")
            {
                // A new row takes the next id from 1 upward, step 1, unless a value is set.
                var id = Columns.Add("Id", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
                id.AutoIncrementStep = 1;
                // Name is the primary key, so it must be unique and not null: adding a second part
                // with the same name throws ConstraintException, and FindByName searches on it.
                PrimaryKey = new[] { Columns.Add("Name", typeof(string)) };
                Columns.Add("OnTop", typeof(bool)).DefaultValue = false;
                Columns.Add("Rotation", typeof(short));
                Columns.Add("Description", typeof(string));
                Columns.Add("Path", typeof(object));
            }

            public int Count => Rows.Count;
            public PartsRow this[int index] => (PartsRow)Rows[index];

            public PartsRow NewPartsRow() => (PartsRow)NewRow();
            public void AddPartsRow(PartsRow row) => Rows.Add(row);
            public void RemovePartsRow(PartsRow row) => Rows.Remove(row);
            /// <summary>
            /// Rows.Find gives null on a miss, and the cast keeps it null.
            /// </summary>
            public PartsRow FindByName(string name) => (PartsRow)Rows.Find(name);

            protected override Type GetRowType() => typeof(PartsRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PartsRow(builder);
        }

        public class PinsDataTable : DataTable
        {
            public PinsDataTable() : base("Pins")
            {
                // PartId has no default, so a pin row left without one holds DBNull, which
                // IsPartIdNull tests.
                Columns.Add("PartId", typeof(int));
                Columns.Add("NetId", typeof(int)).DefaultValue = 0;
                Columns.Add("Num", typeof(string));
                Columns.Add("Name", typeof(string));
                Columns.Add("X", typeof(int)).DefaultValue = 0;
                Columns.Add("Y", typeof(int)).DefaultValue = 0;
                Columns.Add("Radius", typeof(int));
                Columns.Add("OnTop", typeof(bool)).DefaultValue = false;
                Columns.Add("BothSide", typeof(bool)).DefaultValue = false;
                Columns.Add("IsNail", typeof(bool)).DefaultValue = false;
            }

            public PinsRow NewPinsRow() => (PinsRow)NewRow();
            public void AddPinsRow(PinsRow row) => Rows.Add(row);

            protected override Type GetRowType() => typeof(PinsRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PinsRow(builder);
        }

        /// <summary>
        /// The typed getters here and in the rows below cast the raw value, so reading a DBNull
        /// field throws InvalidCastException; test it with IsNull first.
        /// </summary>
        public class ContourRow : DataRow
        {
            internal ContourRow(DataRowBuilder builder) : base(builder) { }

            public int X { get => (int)this["X"]; set => this["X"] = value; }
            public int Y { get => (int)this["Y"]; set => this["Y"] = value; }
            public short Radius { get => (short)this["Radius"]; set => this["Radius"] = value; }
        }

        public class NetsRow : DataRow
        {
            internal NetsRow(DataRowBuilder builder) : base(builder) { }

            public int Id { get => (int)this["Id"]; set => this["Id"] = value; }
            public string Name { get => (string)this["Name"]; set => this["Name"] = value; }
        }

        public class PartsRow : DataRow
        {
            internal PartsRow(DataRowBuilder builder) : base(builder) { }

            public int Id { get => (int)this["Id"]; set => this["Id"] = value; }
            public string Name { get => (string)this["Name"]; set => this["Name"] = value; }
            public bool OnTop { get => (bool)this["OnTop"]; set => this["OnTop"] = value; }
            public short Rotation { get => (short)this["Rotation"]; set => this["Rotation"] = value; }
            public string Description { get => (string)this["Description"]; set => this["Description"] = value; }
            public object Path { get => this["Path"]; set => this["Path"] = value; }
        }

        public class PinsRow : DataRow
        {
            internal PinsRow(DataRowBuilder builder) : base(builder) { }

            public int PartId { get => (int)this["PartId"]; set => this["PartId"] = value; }
            public int NetId { get => (int)this["NetId"]; set => this["NetId"] = value; }
            public string Num { get => (string)this["Num"]; set => this["Num"] = value; }
            public string Name { get => (string)this["Name"]; set => this["Name"] = value; }
            public int X { get => (int)this["X"]; set => this["X"] = value; }
            public int Y { get => (int)this["Y"]; set => this["Y"] = value; }
            public int Radius { get => (int)this["Radius"]; set => this["Radius"] = value; }
            public bool OnTop { get => (bool)this["OnTop"]; set => this["OnTop"] = value; }
            public bool BothSide { get => (bool)this["BothSide"]; set => this["BothSide"] = value; }
            public bool IsNail { get => (bool)this["IsNail"]; set => this["IsNail"] = value; }

            public bool IsPartIdNull() => IsNull("PartId");
        }
    }
}
