using System.Collections.Generic;
using SlimDX;

namespace InductiveRotation.PatternRenderers.RenderingHelpers {
    //encapsulates a linked list of n nodes by a model with 6*n vertices
    public class LinkedListPatternModel {

        private LinkedList<Vector2> vertices = new LinkedList<Vector2>();
        private LinkedList<Vector2> texCoords = new LinkedList<Vector2>();

        /// <summary>
        /// Both properties hand out the stored lists themselves, so callers fill or edit the model
        /// in place.
        /// </summary>
        public LinkedList<Vector2> TextureCoordinates {
            get { return texCoords; }
        }
        public LinkedList<Vector2> Vertices {
            get { return vertices; }
        }

    }
}
