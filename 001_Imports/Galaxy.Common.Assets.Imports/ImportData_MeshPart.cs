/*
 * Reads one XNA ModelMeshPart's vertex and index buffers into arrays and builds an Asset_Geometry
 * that holds only the vertices and indices this part uses. The constructor pulls the data. The
 * owning mesh then calls ConvertToModelSpace, GatherExtents and GenerateCleanVertexArray, each of
 * which rewrites Data_Position in place, and skips the first two for avatars. Data_BlendIndices is
 * internal so the mesh can rewrite bone indices in place, and GenerateCleanVertexArray copies
 * whatever values it then holds.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Galaxy.Common.Assets.Imports;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets.Imports
{
    internal class ImportData_MeshPart
    {
        private readonly ModelMeshPart XNAPart;
        internal int PartNumber;

        internal AssetUploadJob UploadJob;

        /// <summary>
        /// These are found by usage in PullBufferData, and only each Offset is used, to read that
        /// attribute out of the interleaved vertex buffer.
        /// </summary>
        private VertexElement Element_Position;
        private VertexElement Element_Normal;
        private VertexElement Element_TexCoord;
        private VertexElement Element_BlendInd;
        private VertexElement Element_BlendWei;

        /// <summary>
        /// Indexed by original vertex number over the whole buffer; the blend arrays stay null for
        /// unskinned parts.
        /// </summary>
        private Vector3[] Data_Position;
        private Vector3[] Data_Normals;
        private Vector2[] Data_TexCoords;
        internal Byte4[] Data_BlendIndices;
        private Vector4[] Data_BlendWeights;
        /// <summary>
        /// Holds the whole index buffer, which the parts of a mesh may share; this part uses only
        /// the range that starts at StartIndex.
        /// </summary>
        private short[] Data_Indices;

        /// <summary>
        /// Vertex count of the whole buffer, not of this part alone.
        /// </summary>
        internal int VertexCount;
        private int Final_VertCount;
        private int Final_IndexCount;
        internal string TextureName;

        internal Asset_Geometry AssetGeometry;
        internal SubAsset_ModelMeshPart SubAssetPart;

        internal ImportData_MeshPart(int partNum, ModelMeshPart xnaPart, DebugLogger logger)
        {
            PartNumber = partNum;
            XNAPart = xnaPart;

            AssetGeometry = new Asset_Geometry(System.Guid.Empty);
            SubAssetPart = new SubAsset_ModelMeshPart(PartNumber);
            VertexCount = XNAPart.VertexBuffer.VertexCount;
            AssetGeometry.PrimCount = XNAPart.PrimitiveCount;

            PullBufferData(logger);
        }

        /// <summary>
        /// Rejects any index buffer that is not 16-bit, because indices are held as short. It then
        /// records each vertex element by usage and copies the attributes with strided GetData. If
        /// two elements share a usage, such as two texture-coordinate sets, the last one wins; a
        /// missing element keeps a default with Offset 0.
        /// </summary>
        private void PullBufferData(DebugLogger logger)
        {
            //first we'll look at the buffers and find out what elements we've got
            if (XNAPart.IndexBuffer.IndexElementSize != Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits)
            {
                string msg = "Model uses 32-bit indices, which are not currently supported.";
                if (logger != null) { logger.AddLine(msg); }
                throw new GalaxyImportException(msg);
            }
            foreach (VertexElement element in XNAPart.VertexBuffer.VertexDeclaration.GetVertexElements())
            {
                    if (element.VertexElementUsage == VertexElementUsage.Position)
                    {
                        Element_Position = element;
                    }
                    else if (element.VertexElementUsage == VertexElementUsage.Normal)
                    {
                        Element_Normal = element;
                    }
                    else if (element.VertexElementUsage == VertexElementUsage.TextureCoordinate)
                    {
                        Element_TexCoord = element;
                    }
                    else if (element.VertexElementUsage == VertexElementUsage.BlendIndices)
                    {
                        Element_BlendInd = element;
                        // Skinning depends on BlendIndices alone, and BlendWeight is read whenever
                        // Skinned is set.
                        AssetGeometry.Skinned = true;
                    }
                    else if (element.VertexElementUsage == VertexElementUsage.BlendWeight)
                    {
                        Element_BlendWei = element;
                    }
            }

            logger?.AddLine("Detected Blends", AssetGeometry.Skinned ? "YES" : "NO");

            //Now we move data from the buffers into our arrays
            Data_Position = new Vector3[VertexCount];
            // Starting at the element's offset and stepping by the vertex stride reads one value
            // per vertex from the interleaved buffer.
            XNAPart.VertexBuffer.GetData(Element_Position.Offset, Data_Position, 0, VertexCount,
                XNAPart.VertexBuffer.VertexDeclaration.VertexStride);

            Data_Normals = new Vector3[VertexCount];
            XNAPart.VertexBuffer.GetData(Element_Normal.Offset, Data_Normals, 0, VertexCount,
                XNAPart.VertexBuffer.VertexDeclaration.VertexStride);
            Data_TexCoords = new Vector2[VertexCount];
            XNAPart.VertexBuffer.GetData(Element_TexCoord.Offset, Data_TexCoords, 0, VertexCount,
                XNAPart.VertexBuffer.VertexDeclaration.VertexStride);
            if (AssetGeometry.Skinned)
            {
                Data_BlendIndices = new Byte4[VertexCount];
                XNAPart.VertexBuffer.GetData(Element_BlendInd.Offset, Data_BlendIndices, 0, VertexCount,
                XNAPart.VertexBuffer.VertexDeclaration.VertexStride);
                Data_BlendWeights = new Vector4[VertexCount];
                XNAPart.VertexBuffer.GetData(Element_BlendWei.Offset, Data_BlendWeights, 0, VertexCount,
                XNAPart.VertexBuffer.VertexDeclaration.VertexStride);
            }

            Data_Indices = new short[XNAPart.IndexBuffer.IndexCount];
            XNAPart.IndexBuffer.GetData(Data_Indices);

            // The #,### format renders a count of zero as an empty string.
            logger?.AddLine("Initial Vertex Count", VertexCount.ToString("#,###"));
            logger?.AddLine("Initial Index Count", XNAPart.IndexBuffer.IndexCount.ToString("#,###"));

            TextureName = string.Empty;
            // The texture comes from a BasicEffect, or else from a SkinnedEffect; any other effect
            // leaves TextureName empty. Only the file-name part of the texture's Name is kept.
            BasicEffect effect = XNAPart.Effect as BasicEffect;
            Texture2D texture = effect != null ? effect.Texture : (XNAPart.Effect as SkinnedEffect)?.Texture;
            if ((texture != null))
            {
                TextureName = Path.GetFileName(texture.Name);
            }
            logger?.AddLine("Texture Name", TextureName);
        }

        /// <summary>
        /// Maps input linearly from [low, high] onto [-0.5, 0.5]: with low -2 and high 6, input 2
        /// gives 4/8 - 0.5 = 0. A flat axis maps to 0 instead of dividing by zero.
        /// </summary>
        private static float NormalizeVertexPosition(float input, float low, float high)
        {
            //We're normalizing between -0.5 and 0.5

            if (high != low)
            {
                return ((input - low) / (high - low)) - 0.5f;
            }

            return 0f;
        }

        /// <summary>
        /// Transforms every buffer vertex in place and feeds it to the centre finder that all the
        /// mesh's parts share.
        /// </summary>
        internal void ConvertToModelSpace(CentreVectorFinder center, Matrix meshTrans)
        {
            for (int i = 0; i < VertexCount; i++)
            {
                Data_Position[i] = Vector3.Transform(Data_Position[i], meshTrans);
                center.IncludeVector(Data_Position[i]);
            }
        }

        /// <summary>
        /// Subtracts the mesh centre in place and widens bounds passed by ref, so the box
        /// accumulates across the mesh's parts.
        /// </summary>
        internal void GatherExtents(Vector3 meshPos, ref Vector3 exHigh, ref Vector3 exLow)
        {
            for (int i = 0; i < VertexCount; i++)
            {
                //--combine meshPos
                Data_Position[i] = Data_Position[i] - meshPos;

                //track extents
                if (Data_Position[i].X < exLow.X) { exLow.X = Data_Position[i].X; }
                if (Data_Position[i].Y < exLow.Y) { exLow.Y = Data_Position[i].Y; }
                if (Data_Position[i].Z < exLow.Z) { exLow.Z = Data_Position[i].Z; }

                if (Data_Position[i].X > exHigh.X) { exHigh.X = Data_Position[i].X; }
                if (Data_Position[i].Y > exHigh.Y) { exHigh.Y = Data_Position[i].Y; }
                if (Data_Position[i].Z > exHigh.Z) { exHigh.Z = Data_Position[i].Z; }
            }
        }

        /// <summary>
        /// Compacts the part in several passes. It wraps every vertex and marks those referenced by
        /// this part's index range after adding VertexOffset. It numbers the referenced vertices
        /// consecutively in original order, rewrites in-range indices to those numbers and marks
        /// the rest -1. It then copies the survivors into AssetGeometry. If the range references
        /// vertices 4, 9, 4, they become 0, 1, 0 and the part keeps two vertices.
        /// </summary>
        internal void GenerateCleanVertexArray(bool isAvatar, Vector3 exHigh, Vector3 exLow)
        {
            //We now have the actual position of all the vertices so we're going to work out which ones are actually referenced
            //Some are referenced in a mesh but not used in the part. These are removed at this point.
            VertexSortWrapper[] Wrapper = new VertexSortWrapper[VertexCount];
            for (int k = 0; k < VertexCount; k++)
            {
                //figure out co-ordinates within the arrays and normalize these
                if (!isAvatar)
                {
                        Data_Position[k].X = NormalizeVertexPosition(Data_Position[k].X, exLow.X, exHigh.X);
                        Data_Position[k].Y = NormalizeVertexPosition(Data_Position[k].Y, exLow.Y, exHigh.Y);
                        Data_Position[k].Z = NormalizeVertexPosition(Data_Position[k].Z, exLow.Z, exHigh.Z);
                }

                //make a wrapper vertex, wrapping it plus a link to its origianl position
                if (AssetGeometry.Skinned)
                {
                    VertexSkinned vert = new VertexSkinned();
                    vert.Position = Data_Position[k];
                    vert.Normal = Data_Normals[k];
                    vert.TextureCoordinate = Data_TexCoords[k];
                    vert.BlendIndices = Data_BlendIndices[k];
                    vert.BlendWeight = Data_BlendWeights[k];
                    Wrapper[k] = new VertexSortWrapper(vert, (short)k);
                }
                else
                {
                    VertexStandard vert = new VertexStandard();
                    vert.Position = Data_Position[k];
                    vert.Normal = Data_Normals[k];
                    vert.TextureCoordinate = Data_TexCoords[k];
                    Wrapper[k] = new VertexSortWrapper(vert, (short)k);
                }
            }

            //Walk through the faces and see which vertices are referenced
            int faceCount = XNAPart.PrimitiveCount * 3;
            int beginCount = XNAPart.StartIndex; //this is actually face count, not byte count
            int endCount = beginCount + faceCount;
            for (int m = beginCount; m < endCount; m++)
            {
                //fix the vertex offset in this index
                int ind = Data_Indices[m] + XNAPart.VertexOffset;
                //mark the new index as 'referenced'
                Wrapper[ind].IsReferenced = true;
                Data_Indices[m] = (short)ind;
            }

            //Walk through vertices and adjust the new vertex number for all that are referenced
            Final_VertCount = 0;
            // New numbers follow original order, so the copy loop below puts each referenced
            // vertex at its Num_New slot.
            for (int r = 0; r < VertexCount; r++)
            {
                if (Wrapper[r].IsReferenced)
                {
                    Wrapper[r].Num_New = (short)Final_VertCount;
                    Final_VertCount++;
                }
            }

            //Do the same for the indicies. also nulls out the unused ones.
            Final_IndexCount = 0;
            for (int j = 0; j < Data_Indices.Length; j++)
            {
                // Out-of-range indices get -1, which is the marker the final copy drops.
                if (j < beginCount || j >= endCount)
                {
                    Data_Indices[j] = -1;
                    continue;
                }
                Final_IndexCount++;
                // Linear search for the wrapper whose Num_Original equals this index; the cost
                // grows with range length times buffer vertex count.
                for (int l = 0; l < VertexCount; l++)
                {
                    if (Wrapper[l].Num_Original == Data_Indices[j])
                    {
                        Data_Indices[j] = Wrapper[l].Num_New;
                        break;
                    }
                }
            }

            //Done. now we can put the vertex data into the final array in order
            int o = 0;
            AssetGeometry.arrVerts = new IGalaxyVertex[Final_VertCount];
            for (int p = 0; p < VertexCount; p++)
            {
                if (Wrapper[p].IsReferenced)
                {
                    AssetGeometry.arrVerts[o] = Wrapper[p].Vertex;
                    o++;
                }
            }

            //and also the index data
            int q = 0;
            AssetGeometry.arrIndices = new short[Final_IndexCount];
            for (int z = 0; z < Data_Indices.Length; z++)
            {
                // Keeps only the renumbered in-range indices, in their original order.
                if (Data_Indices[z] > -1)
                {
                    AssetGeometry.arrIndices[q] = Data_Indices[z];
                    q++;
                }
            }
        }
    }
}
