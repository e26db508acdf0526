/*
 * Moves liquid between neighbouring Land cells, storing amounts in each cell's Liquid and keeping
 * the QuadTree water holding the cells that carry liquid. Each cell first drains downward, then
 * sideways to the left and right, then upward under pressure, with vertical amounts from
 * GetStableAmount and sideways ones as a damped fraction of the level difference. Settle repeats
 * passes over a working list until every cell in it is dry or unchanged, while Simulate makes one
 * pass per call, skipping cells marked Settled and using MinMass as the dryness threshold.
 * Neighbours come from the Generator given to the constructor.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion
namespace Infinidrill {
    /// <summary>
    /// Interface class for processing water
    /// </summary>
    public class Liquid {
        // Reference to the world
        private Generator generator;
        /// <summary>
        /// Amount a cell holds when full and uncompressed; GetStableAmount uses it as the reference
        /// level for the lower of two stacked cells.
        /// </summary>
        private float MaxMass = 1;
        /// <summary>
        /// Extra liquid the lower of two stacked cells keeps over the upper one once their total
        /// exceeds one full cell, which lets pressure push liquid upward.
        /// </summary>
        private float MaxCompress = 0.2f;
        /// <summary>
        /// Flows larger than this are halved before being applied; smaller flows are applied in
        /// full.
        /// </summary>
        private float MinFlow = 0.01f;
        /// <summary>
        /// Caps how much moves down or up in one step; sideways flows are limited only by the
        /// source cell's own liquid.
        /// </summary>
        private float MaxSpeed = 1;

        /// <summary>
        /// Simulate treats a cell at or below this amount as dry, zeroing it and dropping it from
        /// the tree; Settle instead tests for zero or less.
        /// </summary>
        public static float MinMass = 0.001f;

        /// <summary>
        /// The generator supplies the GetBottom, GetLeft, GetRight and GetTop lookups used by both
        /// passes.
        /// </summary>
        public Liquid(Generator generator) {
            this.generator = generator;
        }

        /// <summary>
        /// Returns how much of totalMass the lower of two stacked cells should hold, the upper
        /// taking the rest. Up to one unit the lower cell takes it all; up to 2.2 the split is (1 +
        /// 0.2 × total) / 1.2, so 1.6 gives 1.1 below and 0.5 above; beyond 2.2 the lower holds 0.2
        /// more than half, so 3 gives 1.6 below and 1.4 above. Both boundaries join continuously.
        /// </summary>
        private float GetStableAmount(float totalMass) {
            if (totalMass <= 1) {
                return 1;
            } else if (totalMass < 2 * MaxMass + MaxCompress) {
                return (MaxMass * MaxMass + totalMass * MaxCompress) / (MaxMass + MaxCompress);
            } else {
                return (totalMass + MaxCompress) / 2;
            }
        }

        /// <summary>
        /// Starts from every cell in the tree and keeps running passes; the loop ends only once
        /// every cell in the list has dried out or come through a pass unchanged.
        /// </summary>
        public void Settle(ref QuadTree<Land> water) {
            List<Land> chunks = water.GetAllObjects();
            while (chunks.Count > 0) {
                Settle(ref chunks, ref water);
            }
        }

        /// <summary>
        /// One pass over the active cells. Cells leave the list once they are empty or unchanged,
        /// and cells that receive water are appended, so the caller repeats passes until the list
        /// is empty. Cells that receive water join water, and cells that empty leave it.
        /// </summary>
        private void Settle(ref List<Land> land, ref QuadTree<Land> water) {
            float flow = 0;

            // The bound re-reads land.Count, so neighbours appended during this pass are visited
            // later in the same pass, and each RemoveAt is paired with xy-- so the element shifted
            // into this slot is not skipped.
            for (int xy = 0; xy < land.Count; xy++) {
                flow = 0;

                // If block doesnt have water, continue
                if (land[xy].Liquid <= 0) {
                    // A dry cell leaves both the working list and the tree.
                    water.Remove(land[xy]);
                    land.RemoveAt(xy);
                    xy--;
                    continue;
                }

                // Compared at the end to decide whether this cell stays in the working list.
                float before = land[xy].Liquid;
                int maxy = land[xy].Chunk.Blocks.GetUpperBound(0);

                // Bottom
                Land bottom = generator.GetBottom(land[xy]);
                // Bottom is handled first, so liquid falls before it spreads; a null or Collidable
                // neighbour takes nothing.
                if (bottom != null) {
                    if (!bottom.Collidable) {
                        // Calculate flow
                        flow = GetStableAmount(land[xy].Liquid + bottom.Liquid) - bottom.Liquid;
                        // Flow raises the bottom neighbour to its stable share of the pair's
                        // total: current 1 over an empty bottom gives GetStableAmount(1) = 1, so
                        // flow 1. Halving applies only when the bottom already holds liquid, so an
                        // empty cell below receives the whole amount in one step.
                        if (bottom.Liquid > 0 && flow > MinFlow) {
                            flow *= 0.5f;
                        }

                        // Constrain flow
                        if (flow < 0)
                            flow = 0;
                        // Vertical flow never exceeds MaxSpeed or what the cell holds, so Liquid
                        // cannot go negative here.
                        if (flow > Math.Min(MaxSpeed, land[xy].Liquid))
                            flow = Math.Min(MaxSpeed, land[xy].Liquid);

                        land[xy].Liquid -= flow;
                        // An empty neighbour is appended to the working list, to be visited later
                        // this pass, and added to the tree if absent. The test reads the level
                        // before the flow is added, so a neighbour reached by a zero flow joins
                        // dry and is dropped when its turn comes.
                        if (bottom.Liquid == 0) {
                            land.Add(bottom);
                            if (!water.Contains(bottom))
                                water.Add(bottom);
                        }
                        bottom.Liquid += flow;
                    }
                }

                // If block doesnt have water, continue
                if (land[xy].Liquid <= 0) {
                    // Rechecked after every transfer so an emptied cell gives nothing to its
                    // remaining neighbours.
                    water.Remove(land[xy]);
                    land.RemoveAt(xy);
                    xy--;
                    continue;
                }

                // Left
                Land left = generator.GetLeft(land[xy]);
                if (left != null) {
                    if (!left.Collidable) {
                        // Calculate flow
                        flow = (land[xy].Liquid - left.Liquid) / 4;
                        // Sideways flow is a quarter of the level difference, halved above
                        // MinFlow, so in effect an eighth; a neighbour at the same or a higher
                        // level receives nothing.
                        if (flow > MinFlow) {
                            flow *= 0.5f;
                        }

                        // Constrain flow
                        if (flow < 0)
                            flow = 0;
                        if (flow > land[xy].Liquid)
                            flow = land[xy].Liquid;

                        land[xy].Liquid -= flow;

                        if (left.Liquid == 0) {
                            land.Add(left);
                            if (!water.Contains(left))
                                water.Add(left);
                        }
                        left.Liquid += flow;
                    }
                }

                // If block doesnt have water, continue
                if (land[xy].Liquid <= 0) {
                    water.Remove(land[xy]);
                    land.RemoveAt(xy);
                    xy--;
                    continue;
                }

                // Right
                Land right = generator.GetRight(land[xy]);
                if (right != null) {
                    if (!right.Collidable) {
                        // Calculate flow
                        flow = (land[xy].Liquid - right.Liquid) / 4;
                        // Right sees the level left after the transfer to the left: a cell of 1
                        // between two dry cells gives 0.125 left, then 0.875 / 8 ≈ 0.109 right.
                        if (flow > MinFlow) {
                            flow *= 0.5f;
                        }

                        // Constrain flow
                        if (flow < 0)
                            flow = 0;
                        if (flow > land[xy].Liquid)
                            flow = land[xy].Liquid;

                        land[xy].Liquid -= flow;

                        if (right.Liquid == 0) {
                            land.Add(right);
                            if (!water.Contains(right))
                                water.Add(right);
                        }
                        right.Liquid += flow;
                    }
                }

                // If block doesnt have water, continue
                if (land[xy].Liquid <= 0) {
                    water.Remove(land[xy]);
                    land.RemoveAt(xy);
                    xy--;
                    continue;
                }

                // Top
                Land top = generator.GetTop(land[xy]);
                if (top != null) {
                    if (!top.Collidable) {
                        // Calculate flow
                        flow = land[xy].Liquid - GetStableAmount(land[xy].Liquid + top.Liquid);
                        // Upward flow is this cell's excess over what it should hold as the lower
                        // of the pair. With current 1.5 and top 0, GetStableAmount(1.5) = 1.3 /
                        // 1.2 ≈ 1.083, so the excess 0.417 is halved to about 0.208. A cell at or
                        // under its stable share pushes nothing up.
                        if (flow > MinFlow) {
                            flow *= 0.5f;
                        }

                        // Constrain flow
                        if (flow < 0)
                            flow = 0;
                        if (flow > Math.Min(MaxSpeed, land[xy].Liquid))
                            flow = Math.Min(MaxSpeed, land[xy].Liquid);

                        land[xy].Liquid -= flow;
                        if (top.Liquid == 0) {
                            land.Add(top);
                            if (!water.Contains(top))
                                water.Add(top);
                        }
                        top.Liquid += flow;
                    }
                }

                // If block doesnt have water, continue
                if (land[xy].Liquid <= 0) {
                    water.Remove(land[xy]);
                    land.RemoveAt(xy);
                    xy--;
                    continue;
                }

                // Didnt change
                if (land[xy].Liquid == before) {
                    // The cell leaves the working list but stays in the tree; exact float equality
                    // means any transfer, however small, keeps it for another pass.
                    land.RemoveAt(xy);
                    xy--;
                    continue;                    
                }
            }
        }

        /// <summary>
        /// A single pass over every cell in the tree, so liquid moves one step per call.
        /// </summary>
        public void Simulate(ref QuadTree<Land> water) {
            List<Land> chunks = water.GetAllObjects();
            Simulate(ref chunks,ref water);
        }

        /// <summary>
        /// The same single pass, limited to the cells the tree returns for area.
        /// </summary>
        public void Simulate(ref QuadTree<Land> water, Rectangle area) {
            List<Land> land = water.GetObjects(area);
            Simulate(ref land, ref water);
        }

        /// <summary>
        /// Newly wet neighbours are added only to the tree, not to the list being walked, so they
        /// are first processed on a later call. Cells marked Settled are skipped until a
        /// neighbour's transfer clears the flag.
        /// </summary>
        private void Simulate(ref List<Land> land,ref QuadTree<Land> water) {
            float flow = 0;

                // Loop through blocks in chunk
                for (int xy = 0; xy < land.Count; xy++) {
                    if (land[xy].Settled)
                        continue;

                    // Store original liquid
                    float before = land[xy].Liquid;

                    // Reset calculations
                    flow = 0;
                    // Amounts at or below MinMass are discarded and the cell drops out of the
                    // tree; Settled is cleared so the cell is not skipped if liquid returns.
                    if (land[xy].Liquid <= MinMass) {
                        land[xy].Liquid = 0;
                        land[xy].Settled = false;
                        water.Remove(land[xy]);
                        continue;
                    }

                    // Bottom
                    // Check adjacent chunks due to water being able to cross over into other chunks
                    Land bottom = generator.GetBottom(land[xy]);
                    if (bottom != null) {
                        if (!bottom.Collidable) {
                            // Calculate flow
                            flow = GetStableAmount(land[xy].Liquid + bottom.Liquid) - bottom.Liquid;
                            // Same flow rules as in Settle: halving only when the bottom already
                            // holds liquid, then clamping to zero and to min(MaxSpeed, current).
                            if (bottom.Liquid > 0 && flow > MinFlow) {
                                flow *= 0.5f;
                            }

                            // Constrain flow
                            if (flow < 0)
                                flow = 0;
                            if (flow > Math.Min(MaxSpeed, land[xy].Liquid))
                                flow = Math.Min(MaxSpeed, land[xy].Liquid);

                            float before1 = bottom.Liquid;
                            land[xy].Liquid -= flow;
                            bottom.Liquid += flow;

                            // Any actual change wakes the neighbour, so a settled cell is
                            // simulated again.
                            if(before1 != bottom.Liquid)
                                bottom.Settled = false;

                            // The neighbour stays in the tree only while it holds more than
                            // MinMass; otherwise its liquid is zeroed and it is removed.
                            if (bottom.Liquid > MinMass) {
                                if (!water.Contains(bottom)) {
                                    water.Add(bottom);
                                }
                            } else {
                                if (water.Contains(bottom)) {
                                    water.Remove(bottom);
                                }

                                bottom.Liquid = 0;
                            }
                        }
                    }

                    // Recheck if block has liquid
                    if (land[xy].Liquid <= MinMass) {
                        land[xy].Liquid = 0;
                        land[xy].Settled = false;
                        water.Remove(land[xy]);
                        continue;
                    }


                    // Left
                    Land left = generator.GetLeft(land[xy]);
                    if (left != null) {
                        if (!left.Collidable) {
                            // Calculate Flow
                            flow = (land[xy].Liquid - left.Liquid) / 4;
                            // Sideways flow is in effect an eighth of the level difference, as in
                            // Settle.
                            if (flow > MinFlow) {
                                flow *= 0.5f;
                            }

                            // Constrain flow
                            if (flow < 0)
                                flow = 0;
                            if (flow > land[xy].Liquid)
                                flow = land[xy].Liquid;

                            // Update block
                            float before1 = left.Liquid;
                            land[xy].Liquid -= flow;
                            left.Liquid += flow;

                            if (before1 != left.Liquid)
                                left.Settled = false;

                            if (left.Liquid > MinMass) {
                                if (!water.Contains(left)) {
                                    water.Add(left);
                                }
                            } else {
                                if (water.Contains(left)) {
                                    water.Remove(left);
                                }

                                left.Liquid = 0;
                            }
                        }
                    }

                    // Recheck if block has liquid
                    if (land[xy].Liquid <= MinMass) {
                        land[xy].Liquid = 0;
                        land[xy].Settled = false;
                        water.Remove(land[xy]);
                        continue;
                    }


                    // Right
                    Land right = generator.GetRight(land[xy]); ;
                    if (right != null) {
                        if (!right.Collidable) {
                            flow = (land[xy].Liquid - right.Liquid) / 4;
                            if (flow > MinFlow) {
                                flow *= 0.5f;
                            }

                            // Constrain flow
                            if (flow < 0)
                                flow = 0;
                            if (flow > land[xy].Liquid)
                                flow = land[xy].Liquid;

                            // Update block
                            float before1 = right.Liquid;
                            land[xy].Liquid -= flow;
                            right.Liquid += flow;

                            if (before1 != right.Liquid)
                                right.Settled = false;

                            if (right.Liquid > MinMass) {
                                if (!water.Contains(right)) {
                                    water.Add(right);
                                }
                            } else {
                                if (water.Contains(right)) {
                                    water.Remove(right);
                                }

                                right.Liquid = 0;
                            }
                        }
                    }

                    // Recheck if block has liquid
                    if (land[xy].Liquid <= MinMass) {
                        land[xy].Liquid = 0;
                        land[xy].Settled = false;
                        water.Remove(land[xy]);
                        continue;
                    }


                    // Top
                    Land top = generator.GetTop(land[xy]);
                    if (top != null) {
                        if (!top.Collidable) {
                            // Calculate flow
                            flow = land[xy].Liquid - GetStableAmount(land[xy].Liquid + top.Liquid);
                            if (flow > MinFlow) {
                                flow *= 0.5f;
                            }

                            // Constrain flow
                            if (flow < 0)
                                flow = 0;
                            if (flow > Math.Min(MaxSpeed, land[xy].Liquid))
                                flow = Math.Min(MaxSpeed, land[xy].Liquid);

                            // Update block
                            float before1 = top.Liquid;
                            land[xy].Liquid -= flow;
                            top.Liquid += flow;

                            if (before1 != top.Liquid)
                                top.Settled = false;

                            if (top.Liquid > MinMass) {
                                if (!water.Contains(top)) {
                                    water.Add(top);
                                }
                            } else {
                                if (water.Contains(top)) {
                                    water.Remove(top);
                                }

                                top.Liquid = 0;
                            }
                        }
                    }

                    // Recheck if block has liquid
                    if (land[xy].Liquid <= MinMass) {
                        land[xy].Liquid = 0;
                        land[xy].Settled = false;
                        water.Remove(land[xy]);
                        continue;
                    }

                    // If no change is made to the block, mark it as settled
                    if (before == land[xy].Liquid)
                    {
                        // SettleCount grows on each unchanged pass; on the eleventh the cell is
                        // marked Settled and skipped until a neighbour's change clears the flag.
                        land[xy].SettleCount += 1;
                        if (land[xy].SettleCount > 10)
                            land[xy].Settled = true;
                    }
                }
        }
    }
}
