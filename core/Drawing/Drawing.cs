using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using SkiaSharp;
using VectorEditor.Core.Drawing.Toolkit;
using VectorEditor.Core.Events;

namespace VectorEditor.Core.Drawing
{
    public class Layer
    {
        public string Name { get; set; } = "Layer 1";
        public bool Visible { get; set; } = true;
        public List<DrawableTreeNode> Children { get; set; } = new List<DrawableTreeNode>();

        public void AddChild(DrawableTreeNode node)
        {
            Children.Add(node);
        }
    }

    /// <summary>
    /// The layers as they were at one moment, to go back to.
    /// </summary>
    public class DrawingCheckpoint
    {
        public DrawingCheckpoint(List<Layer> layers)
        {
            LayersJson = JsonSerializer.Serialize(layers, DrawingJson.Options);
        }

        public string LayersJson { get; }

        public List<Layer> Restore() => JsonSerializer.Deserialize<List<Layer>>(LayersJson, DrawingJson.Options);
    }

    /// <summary>
    /// The document model: layers of objects, the view's camera, and the Lua program of a drawing
    /// in program mode. It is saved as JSON (the native .vex format).
    /// </summary>
    public class Drawing
    {
        private List<Layer> layers = new List<Layer> { new Layer() };

        public Drawing()
        {
            CommandModeCheckpoint = new DrawingCheckpoint(new List<Layer> { new Layer() });
        }

        public List<Layer> Layers
        {
            get => layers;
            set => layers = value != null && value.Count > 0 ? value : new List<Layer> { new Layer() };
        }

        public int ActiveLayerIndex { get; set; }

        [JsonIgnore]
        public Layer ActiveLayer => Layers[Math.Clamp(ActiveLayerIndex, 0, Layers.Count - 1)];

        [JsonIgnore]
        public Camera Camera { get; } = new Camera();

        public DrawingMode Mode { get; set; }
        public string ProgramText { get; set; } = "";

        /// <summary>What the drawing held when it became a program; each run starts from it.</summary>
        [JsonIgnore]
        public DrawingCheckpoint CommandModeCheckpoint { get; set; }

        public string CheckpointLayers
        {
            get => CommandModeCheckpoint.LayersJson;
            set => CommandModeCheckpoint = new DrawingCheckpoint(JsonSerializer.Deserialize<List<Layer>>(value, DrawingJson.Options));
        }

        [JsonIgnore]
        public IEnumerable<DrawableTreeNode> AllObjects => Layers.SelectMany(l => l.Children);

        [JsonIgnore]
        public int ObjectCount => AllObjects.Sum(o => o.ObjectCount);

        /// <summary>Raised when a program or plugin changed the objects.</summary>
        public event EventHandler<DrawingChangedEventArgs> Changed;

        public void RaiseChanged(string description) => Changed?.Invoke(this, new DrawingChangedEventArgs(description));

        public DrawingCheckpoint CreateCheckpoint() => new DrawingCheckpoint(Layers);

        public void RestoreCheckpoint(DrawingCheckpoint checkpoint)
        {
            Layers = checkpoint.Restore();
        }

        /// <summary>The bounds of the visible objects, or null when there are none.</summary>
        [JsonIgnore]
        public BoundingBox VisualBounds
        {
            get
            {
                BoundingBox box = null;
                foreach (var layer in Layers.Where(l => l.Visible))
                {
                    foreach (var o in layer.Children.Where(c => !c.Hidden))
                    {
                        box = BoundingBox.Union(box, o.VisualBounds);
                    }
                }
                return box;
            }
        }

        /// <summary>Clears the canvas, then draws the visible layers through the camera.</summary>
        public void Render(SKCanvas canvas, int pixelWidth, int pixelHeight)
        {
            canvas.Clear();
            canvas.Save();
            var m = Camera.Matrix;
            canvas.Concat(ref m);
            RenderObjects(canvas);
            canvas.Restore();
        }

        /// <summary>Draws the visible layers in drawing coordinates.</summary>
        public void RenderObjects(SKCanvas canvas)
        {
            foreach (var layer in Layers.Where(l => l.Visible))
            {
                foreach (var o in layer.Children)
                {
                    o.Render(canvas);
                }
            }
        }

        public void ZoomToAll()
        {
            var bounds = VisualBounds;
            if (bounds != null)
            {
                Camera.ZoomToRect(bounds.Rect);
            }
        }

        public string ToJson() => JsonSerializer.Serialize(this, DrawingJson.Options);

        public static Drawing FromJson(string json) => JsonSerializer.Deserialize<Drawing>(json, DrawingJson.Options)
            ?? throw new FormatException("Not a drawing.");
    }
}
