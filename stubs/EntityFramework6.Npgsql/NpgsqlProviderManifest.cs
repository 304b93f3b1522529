// Stand-in for the EntityFramework6.Npgsql package (EF6 provider for PostgreSQL), because the package
// registry here does not serve it. The provider manifest: the PostgreSQL store types the model's
// property types map to (Guid, strings, whole and floating numbers, decimal, bool, DateTime, byte[]).
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace Npgsql
{
    internal sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Only these store types are listed, while the package's manifest also lists others such
        /// as date, time and xml, so a model column of a type missing here has no store type to map
        /// to.
        /// </summary>
        private const string ManifestXml =
@"<?xml version='1.0' encoding='utf-8'?>
<ProviderManifest Namespace='Npgsql' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'>
  <Types>
    <Type Name='bool' PrimitiveTypeKind='Boolean' />
    <Type Name='int2' PrimitiveTypeKind='Int16' />
    <Type Name='int4' PrimitiveTypeKind='Int32' />
    <Type Name='int8' PrimitiveTypeKind='Int64' />
    <Type Name='float4' PrimitiveTypeKind='Single' />
    <Type Name='float8' PrimitiveTypeKind='Double' />
    <Type Name='numeric' PrimitiveTypeKind='Decimal'>
      <FacetDescriptions>
        <Precision Minimum='1' Maximum='1000' DefaultValue='18' Constant='false' />
        <Scale Minimum='0' Maximum='1000' DefaultValue='2' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='uuid' PrimitiveTypeKind='Guid' />
    <Type Name='timestamp' PrimitiveTypeKind='DateTime'>
      <FacetDescriptions>
        <Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='timestamptz' PrimitiveTypeKind='DateTimeOffset'>
      <FacetDescriptions>
        <Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='interval' PrimitiveTypeKind='Time'>
      <FacetDescriptions>
        <Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='bytea' PrimitiveTypeKind='Binary'>
      <FacetDescriptions>
        <MaxLength DefaultValue='2147483647' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='text' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength DefaultValue='1073741823' Constant='true' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='varchar' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='10485760' DefaultValue='10485760' Constant='false' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='bpchar' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='10485760' DefaultValue='1' Constant='false' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='true' Constant='true' />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        /// <summary>
        /// Takes no server version, unlike the package's manifest, whose constructor receives the
        /// manifest token.
        /// </summary>
        public NpgsqlProviderManifest() : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
        }

        /// <summary>
        /// Every information type throws, including the store schema definition and mapping, which
        /// the package's manifest returns from schema XML it ships with.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            // Store schema definitions (for reverse engineering) are not provided.
            throw new ProviderIncompatibleException("The Npgsql provider does not provide " + informationType);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            string name = storeType.EdmType.Name;
            PrimitiveType edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (name)
            {
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "varchar":
                case "bpchar":
                    if (storeType.Facets.TryGetValue("MaxLength", false, out Facet length) && !length.IsUnbounded && length.Value != null)
                    {
                        return TypeUsage.CreateStringTypeUsage(edm, true, name == "bpchar", (int)length.Value);
                    }
                    return TypeUsage.CreateStringTypeUsage(edm, true, name == "bpchar");
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case "numeric":
                    if (storeType.Facets.TryGetValue("Precision", false, out Facet precision) && precision.Value != null
                        && storeType.Facets.TryGetValue("Scale", false, out Facet scale) && scale.Value != null)
                    {
                        return TypeUsage.CreateDecimalTypeUsage(edm, (byte)precision.Value, (byte)scale.Value);
                    }
                    return TypeUsage.CreateDecimalTypeUsage(edm);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var primitive = edmType.EdmType as PrimitiveType;
            if (primitive == null) throw new ArgumentException("Not a primitive type: " + edmType);
            switch (primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return Store("bool");
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return Store("int2");
                case PrimitiveTypeKind.Int32: return Store("int4");
                case PrimitiveTypeKind.Int64: return Store("int8");
                case PrimitiveTypeKind.Single: return Store("float4");
                case PrimitiveTypeKind.Double: return Store("float8");
                case PrimitiveTypeKind.Guid: return Store("uuid");
                case PrimitiveTypeKind.DateTime: return Store("timestamp");
                case PrimitiveTypeKind.DateTimeOffset: return Store("timestamptz");
                case PrimitiveTypeKind.Time: return Store("interval");
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["bytea"], false);
                case PrimitiveTypeKind.Decimal:
                    byte p = 18, s = 2;
                    if (edmType.Facets.TryGetValue("Precision", false, out Facet precision) && precision.Value is byte pv) p = pv;
                    if (edmType.Facets.TryGetValue("Scale", false, out Facet scale) && scale.Value is byte sv) s = sv;
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["numeric"], p, s);
                case PrimitiveTypeKind.String:
                    bool fixedLength = edmType.Facets.TryGetValue("FixedLength", false, out Facet fixedFacet) && fixedFacet.Value is bool f && f;
                    if (edmType.Facets.TryGetValue("MaxLength", false, out Facet length) && !length.IsUnbounded && length.Value is int max)
                    {
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType[fixedLength ? "bpchar" : "varchar"], true, fixedLength, max);
                    }
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
                default:
                    throw new NotSupportedException("No PostgreSQL type for " + primitive.PrimitiveTypeKind);
            }
        }

        private TypeUsage Store(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        public override bool SupportsInExpression()
        {
            return true;
        }
    }
}
