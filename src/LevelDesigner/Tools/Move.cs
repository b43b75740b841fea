using Game;
using LevelDesigner.Undo;
using System;
using UnityEngine;

namespace LevelDesigner.Tools
{
    /// <summary>
    /// Drags the current selection by whole cells; one drag is recorded as a single undo step, even
    /// though it updates on many frames.
    /// </summary>
    public class Move : Tool
    {
        private bool dragging = false;
        private bool strokeStarted = false;
        Vector2 dragStartPos;
        /// <summary>
        /// Offset already applied during this drag, in cells; each frame only the difference from
        /// it is moved.
        /// </summary>
        int[] dragGridOffset = new int[] { -1, -1 };

        public Move(LevelDesignerRootLogic levelDesignerRootLogic) : base(levelDesignerRootLogic)
        {
        }

        public override void OnEnable()
        {
        }

        public override void OnDisable()
        {
        }

        public override void Update()
        {
            UpdateMouse();

            Document currentDocument = levelDesignerRootLogic.CurrentDocument;
            SectionViewLogic currentSection = currentDocument.CurrentSection;

            //If we have a selection buffer, let the user stretch and move it around.
            if (currentSection.currentSelectionBuffer != null || currentSection.selectionGrid.HasNonEmptyTiles())
            {
                if (!ignoreMouse[0])
                {
                    if (mouseWasDown[0])
                    {
                        if (!dragging)
                        {
                            dragging = true;
                            dragStartPos = Input.mousePosition;
                            dragGridOffset[0] = 0;
                            dragGridOffset[1] = 0;
                        }

                        // Compute the number of squares the selection has moved.

                        // Convert the current drag delta from screen coordinates
                        // to grid coordinates.  IMPORTANT: Simply #DeltaScreen.x / #scalar
                        // won't work here because the coordinate system is different
                        // and inverted on the Y axis.

                        float[] gridDragDelta = GetDragDelta();
                        // Rounding snaps the float delta to the nearest cell, so the selection
                        // jumps once the pointer passes half a cell.
                        int[] gridDragDeltaInt = new int[] { Mathf.RoundToInt(gridDragDelta[0]), Mathf.RoundToInt(gridDragDelta[1]) };

                        // If it's any different than if we did it last frame, then we
                        // need to *do* something about it.
                        if (gridDragDeltaInt[0] != dragGridOffset[0] || gridDragDeltaInt[1] != dragGridOffset[1])
                        {
                            // Need to convert a grid selection into a selection buffer first
                            if (currentSection.currentSelectionBuffer == null)
                            {
                                // A minor undo step so turning the grid selection into a buffer is
                                // grouped with the move that follows it.
                                UndoState createSelectionBufferUS = new CreateSelectionBuffer(currentDocument.undoQueue, currentSection).SetFriendlyName("Create Selection Buffer").MakeMinorStep(true);
                                currentDocument.undoQueue.PushUndoState(createSelectionBufferUS);
                                currentSection.MakeCurrentSelectionBuffer();
                            }
                            else
                            {
                                // Removes the buffer's previous preview before moving it,
                                // otherwise the old position stays drawn.
                                currentSection.EraseToolModifiers(currentSection.currentSelectionBuffer);
                            }

                            // Pushes the move undo state only once per drag, on the first actual
                            // cell change.
                            if (!strokeStarted)
                            {
                                strokeStarted = true;
                                UndoState moveSelectionBufferUS = new MoveSelectionBuffer(currentDocument.undoQueue, currentSection).SetFriendlyName("Move Selection Buffer");
                                currentDocument.undoQueue.PushUndoState(moveSelectionBufferUS);
                            }

                            // Incremental move: with a previous offset of (1,0) and a new one of
                            // (3,-1), the buffer moves by (2,-1).
                            int[] gridMove = new int[] { gridDragDeltaInt[0] - dragGridOffset[0], gridDragDeltaInt[1] - dragGridOffset[1] };
                            currentSection.currentSelectionBuffer.MoveAll(gridMove);

                            currentSection.ApplySelectionBufferOnToolModifier(currentSection.currentSelectionBuffer);

                            // Update the dragGridOffset to be this new value
                            dragGridOffset[0] = gridDragDeltaInt[0];
                            dragGridOffset[1] = gridDragDeltaInt[1];
                        }
                    }
                    else if (dragging)
                    {
                        // Releasing the button ends the stroke, so the next drag starts a new undo
                        // step.
                        dragging = false;
                        strokeStarted = false;
                    }
                }

                // Check for right mouse to deselect everything.
                if (!ignoreMouse[1] && Input.GetMouseButtonDown(1))
                {
                    // Right click deselects even in the middle of a drag.
                    levelDesignerRootLogic.DeselectAll();
                }
    		}
        }

        /// <summary>
        /// Delta in fractional cells from the drag start, measured on the selection grid.
        /// </summary>
        private float[] GetDragDelta()
        {
            SpriteGrid grid = this.levelDesignerRootLogic.CurrentDocument.CurrentSection.selectionGrid;
            float[] gridPos1 = grid.GridFloatPositionAtScreenPosition(dragStartPos);
            float[] gridPos2 = grid.GridFloatPositionAtScreenPosition(Input.mousePosition);

            //This works despite swapping the Y which inverts the delta because we're subtracting both components.
            return new float[] { gridPos2[0] - gridPos1[0], gridPos2[1] - gridPos1[1] };
        }
    }
}
