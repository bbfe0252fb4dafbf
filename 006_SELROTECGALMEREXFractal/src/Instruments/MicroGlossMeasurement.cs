/*
 * Holds a named, timestamped set of gloss readings at the 20°, 60° and 85° geometries. The
 * readings are kept in two forms, the decoded Gloss map and the serialized CoreGlossData bytes.
 * Setting either form clears the other, so only one is current. Each getter rebuilds its own form
 * from the other on first access and keeps the result. Constructors record the creating user and
 * the local time, start with an empty map and can fill all three geometries.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MicroGlossMeasurement : ICreated, INamed
    {
        /// <summary>
        /// Gloss at 20° geometry.
        /// </summary>
        public static readonly Geometry GeometryGloss20 = new Geometry(20, 20, 0, 10);

        /// <summary>
        /// Gloss at 60° geometry.
        /// </summary>
        public static readonly Geometry GeometryGloss60 = new Geometry(60, 60, 0, 10);

        /// <summary>
        /// Gloss at 85° geometry.
        /// </summary>
        public static readonly Geometry GeometryGloss85 = new Geometry(85, 85, 0, 10);

        /// <summary>
        /// The geometries in which the gloss units are measured.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { GeometryGloss20, GeometryGloss60, GeometryGloss85 });

        public int ID { get; protected set; }
        public String Name { get; set; }
        public DateTime Created { get; protected set; }
        public String Creator { get; protected set; }
        public String InstrumentId { get; set; }

        /// <summary>
        /// After a set, only one of these two fields holds the data; the other is filled lazily
        /// from it by the matching getter.
        /// </summary>
        private byte[] _bufferGlossData;
        private GeometriesBase<double> _cachedGeometries;
        /// <summary>
        /// The measurement data
        /// </summary>
        public GeometriesBase<double> Gloss
        {
            get
            {
                // Decoding happens under a lock on the buffer and only if no map is cached yet.
                // With no buffer at all, the cached map, possibly null, is returned as it is.
                if (_bufferGlossData != null)
                    lock (_bufferGlossData)
                        if (_cachedGeometries == null)
                            using (var stream = new MemoryStream(_bufferGlossData))
                            {
                                var context = new DecodeContext(stream);
                                context.Decode(out _cachedGeometries);
                            }
                return _cachedGeometries;
            }

            private set
            {
                // The buffer is dropped so that CoreGlossData encodes the new map the next time it
                // is read.
                _bufferGlossData = null;
                _cachedGeometries = value;
            }
        }

        /// <summary>
        /// The measurement data serialized for storage
        /// </summary>
        public Byte[] CoreGlossData
        {
            get
            {
                // Encoding happens under a lock on the cached map and only when no buffer is held.
                // The inner context is disposed before ToArray copies the stream's bytes.
                if (_cachedGeometries != null)
                    lock (_cachedGeometries)
                        if (_bufferGlossData == null)
                        {
                            using (var stream = new MemoryStream())
                            {
                                using (var context = new EncodeContext(stream))
                                {
                                    context.Encode(_cachedGeometries);
                                }
                                _bufferGlossData = stream.ToArray();
                            }
                        }
                return _bufferGlossData;
            }

            protected set
            {
                _bufferGlossData = value;
                // The cache is dropped so that Gloss decodes these bytes the next time it is read.
                _cachedGeometries = null;
            }
        }

        /// <returns>Returns NaN if Gloss doesn't contain a value for the 20° geometry.</returns>
        public double Gloss20 { get { return (!Gloss.ContainsKey(GeometryGloss20)) ? Double.NaN : Gloss[GeometryGloss20]; } }

        /// <returns>Returns NaN if Gloss doesn't contain a value for the 60° geometry.</returns>
        public double Gloss60 { get { return (!Gloss.ContainsKey(GeometryGloss60)) ? Double.NaN : Gloss[GeometryGloss60]; } }

        /// <returns>Returns NaN if Gloss doesn't contain a value for the 85° geometry.</returns>
        public double Gloss85 { get { return (!Gloss.ContainsKey(GeometryGloss85)) ? Double.NaN : Gloss[GeometryGloss85]; } }

        public MicroGlossMeasurement()
        {
            // The result takes the form domain, backslash, user name, for example DOMAIN\name, and
            // Created is local rather than UTC time.
            Creator = Environment.UserDomainName + "\\" + Environment.UserName;
            Created = DateTime.Now;
            // Starting with an empty map rather than null lets Gloss20, Gloss60 and Gloss85 return
            // NaN, and lets the Add calls in the other constructors work.
            Gloss = new Geometries<double>();
        }

        public MicroGlossMeasurement(string name)
            : this()
        {
            Name = name;
        }

        public MicroGlossMeasurement(string name, string instrumentId, double gloss20, double gloss60, double gloss85)
            : this(name)
        {
            InstrumentId = instrumentId;
            // The Gloss getter returns the map set in the default constructor, because no buffer
            // exists yet.
            Gloss.Add(GeometryGloss20, gloss20);
            Gloss.Add(GeometryGloss60, gloss60);
            Gloss.Add(GeometryGloss85, gloss85);
        }

        public override string ToString()
        {
            // Each value is shown with one decimal, so 12.345 prints as 12.3; a missing geometry
            // prints as the culture's NaN symbol.
            return String.Format("Gloss 20°: {0} Gloss 60°: {1} Gloss 85°: {2}",
                                 Gloss20.ToString("0.0"), Gloss60.ToString("0.0"),
                                 Gloss85.ToString("0.0"));
        }
    }
}
