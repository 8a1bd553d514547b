// Part of the AutoCAD stand-in: reads and writes its plain text drawing format, which stands in
// for AutoCAD's drawing files. One item a line, "#" starts a comment, handles are hex:
//   measurement metric|english
//   solid|region|body|surface <handle>        an entity of the current space
//   face <colour> / edge <colour>             a face or edge of the entity above; colour "R,G,B" or an index
//   block <handle> <name> ... end             a block definition; the lines between are its entities
//   insert <handle> <block> [16 numbers]      a block reference; its transform row by row, comma separated
//   variable <handle> <name> <value> = <expression>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingFile
    {
        internal static string KindOf(Entity e)
        {
            return e is Solid3d ? "solid" : e is Region ? "region" : e is Body ? "body" : e is Surface ? "surface" : "insert";
        }

        internal static Database Read(string fileName)
        {
            if (!File.Exists(fileName))
                throw new Runtime.Exception("eFileNotFound: " + fileName);
            Database db = new Database();
            BlockTableRecord space = db.ModelSpace;
            Entity last = null;
            int n = 0;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                n++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (t[0])
                    {
                        case "measurement":
                            db.Measurement = t[1] == "english" ? MeasurementValue.English : t[1] == "metric" ? MeasurementValue.Metric : throw new FormatException(t[1]);
                            break;
                        case "solid": space.Entities.Add(last = new Solid3d { Handle = ReadHandle(t[1]) }); break;
                        case "region": space.Entities.Add(last = new Region { Handle = ReadHandle(t[1]) }); break;
                        case "body": space.Entities.Add(last = new Body { Handle = ReadHandle(t[1]) }); break;
                        case "surface": space.Entities.Add(last = new Surface { Handle = ReadHandle(t[1]) }); break;
                        case "face": last.Faces.Add(ReadColor(t[1])); break;
                        case "edge": last.Edges.Add(ReadColor(t[1])); break;
                        case "block":
                            space = new BlockTableRecord { Handle = ReadHandle(t[1]), Name = t[2] };
                            db.Blocks.Add(space);
                            break;
                        case "end": space = db.ModelSpace; break;
                        case "insert":
                            space.Entities.Add(last = new BlockReference
                            {
                                Handle = ReadHandle(t[1]),
                                BlockTableRecord = new ObjectId(db.Blocks.First(b => b.Name == t[2])),
                                BlockTransform = t.Length > 3 ? new Matrix3d(t[3].Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()) : Matrix3d.Identity
                            });
                            break;
                        case "variable":
                            if (db.ModelSpace.Network == null)
                                db.ModelSpace.Network = new AssocNetwork();
                            db.ModelSpace.Network.Variables.Add(new AssocVariable
                            {
                                Handle = ReadHandle(t[1]),
                                Name = t[2],
                                Number = double.Parse(t[3], CultureInfo.InvariantCulture),
                                Expression = line.Substring(line.IndexOf('=') + 1).Trim(),
                                Network = db.ModelSpace.Network
                            });
                            break;
                        default:
                            throw new FormatException("unknown item " + t[0]);
                    }
                }
                catch (System.Exception e) when (!(e is Runtime.Exception))
                {
                    throw new Runtime.Exception(fileName + ":" + n + ": " + e.Message);
                }
            }
            return db;
        }

        internal static void Write(Database db, string fileName)
        {
            using (StreamWriter w = new StreamWriter(fileName))
            {
                w.WriteLine("# drawing written by the AutoCAD stand-in");
                w.WriteLine("measurement " + (db.Measurement == MeasurementValue.English ? "english" : "metric"));
                foreach (BlockTableRecord block in db.Blocks)
                {
                    w.WriteLine("block {0} {1}", block.Handle, block.Name);
                    WriteEntities(w, block);
                    w.WriteLine("end");
                }
                WriteEntities(w, db.ModelSpace);
                if (db.ModelSpace.Network != null)
                    foreach (AssocVariable v in db.ModelSpace.Network.Variables)
                        w.WriteLine("variable {0} {1} {2} = {3}", v.Handle, v.Name, v.Number.ToString("R", CultureInfo.InvariantCulture), v.Expression);
            }
        }

        private static void WriteEntities(StreamWriter w, BlockTableRecord space)
        {
            foreach (Entity e in space.Entities)
            {
                if (e is BlockReference r)
                {
                    string m = string.Join(",", r.BlockTransform.ToArray().Select(x => x.ToString("R", CultureInfo.InvariantCulture)));
                    w.WriteLine("insert {0} {1} {2}", r.Handle, ((BlockTableRecord)r.BlockTableRecord.Object).Name, m);
                    continue;
                }
                w.WriteLine("{0} {1}", KindOf(e), e.Handle);
                foreach (Color c in e.Faces)
                    w.WriteLine("face " + c);
                foreach (Color c in e.Edges)
                    w.WriteLine("edge " + c);
            }
        }

        private static Handle ReadHandle(string hex) { return new Handle(Convert.ToInt64(hex, 16)); }

        private static Color ReadColor(string text)
        {
            string[] rgb = text.Split(',');
            return rgb.Length == 3 ? Color.FromRgb(byte.Parse(rgb[0]), byte.Parse(rgb[1]), byte.Parse(rgb[2])) : Color.FromColorIndex(ColorMethod.ByAci, short.Parse(text));
        }
    }
}
