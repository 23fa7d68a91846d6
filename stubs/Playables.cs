// Stand-in for Unity's playables: graphs of clip inputs under a layer mixer, stepped each frame by
// the editor loop, firing the clip's animation events as SendMessage does.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
    internal class PlayableNode
    {
        public AnimationClip clip;
        public double time;
        public double speed = 1;
        public bool playing = true;
        public bool fromStart = true;
        public PlayableNode[] inputs = new PlayableNode[0];
        public float[] weights = new float[0];
    }

    internal class GraphData
    {
        public bool playing;
        public Animator animator;
        public PlayableNode source;

        /// <summary>
        /// Only the clip inputs directly under the source node are advanced, and only while their
        /// weight is above zero. No pose is applied to the Animator, whereas Unity's layer mixer
        /// also blends and writes the animated values. What remains is clip time and animation
        /// events.
        /// </summary>
        public void Step(double deltaTime)
        {
            for (int i = 0; playing && source != null && i < source.inputs.Length; i++)
            {
                PlayableNode node = source.inputs[i];
                if (node != null && node.clip != null && node.playing && source.weights[i] > 0)
                {
                    Advance(node, deltaTime * node.speed);
                }
            }
        }

        private void Advance(PlayableNode node, double delta)
        {
            AnimationClip clip = node.clip;
            double from = node.time, to = from + delta;
            bool fromStart = node.fromStart;
            node.fromStart = false;
            if (!clip.isLooping && to >= clip.length)
            {
                to = clip.length;
                node.playing = false;
            }
            node.time = clip.isLooping ? to % clip.length : to;
            List<AnimationEvent> due = clip.events.Where(e => (e.time > from || fromStart && e.time >= from) && e.time <= to).ToList();
            if (clip.isLooping && to >= clip.length)
            {
                due.AddRange(clip.events.Where(e => e.time <= node.time));
            }
            foreach (AnimationEvent animationEvent in due)
            {
                SendMessage(animationEvent);
            }
        }

        private void SendMessage(AnimationEvent animationEvent)
        {
            foreach (MonoBehaviour behaviour in animator.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                EditorLoop.Call(behaviour, animationEvent.functionName, animationEvent.stringParameter);
            }
        }
    }

    public struct PlayableHandle
    {
        internal PlayableNode node;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct Playable : IPlayable
    {
        internal PlayableNode node;

        public PlayableHandle GetHandle() => new PlayableHandle { node = node };
    }

    public struct PlayableGraph
    {
        internal GraphData data;

        public static PlayableGraph Create(string name)
        {
            PlayableGraph graph = new PlayableGraph { data = new GraphData() };
            EditorLoop.Graphs.Add(graph.data);
            return graph;
        }

        public bool IsValid() => data != null && EditorLoop.Graphs.Contains(data);

        public void Destroy()
        {
            EditorLoop.Graphs.Remove(data);
        }

        public void Play()
        {
            data.playing = true;
        }

        /// <summary>
        /// The output port is ignored, the input port is overwritten even if already taken, and the
        /// result is always true. Unity checks the connection.
        /// </summary>
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            destination.GetHandle().node.inputs[destinationInputPort] = source.GetHandle().node;
            return true;
        }
    }

    public static class PlayableExtensions
    {
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            playable.GetHandle().node.time = value;
            playable.GetHandle().node.fromStart = true;
        }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            playable.GetHandle().node.speed = value;
        }

        public static void Play<U>(this U playable) where U : struct, IPlayable
        {
            playable.GetHandle().node.playing = true;
        }

        /// <summary>
        /// Empty here, so the node stays in its parent's inputs. Unity destroys the playable.
        /// </summary>
        public static void Destroy<U>(this U playable) where U : struct, IPlayable
        {
        }

        public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            return new Playable { node = playable.GetHandle().node.inputs[inputIndex] };
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            playable.GetHandle().node.weights[inputIndex] = weight;
        }
    }
}

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        private PlayableNode node;

        public PlayableHandle GetHandle() => new PlayableHandle { node = node };

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return new AnimationClipPlayable { node = new PlayableNode { clip = clip } };
        }
    }

    public struct AnimationLayerMixerPlayable : IPlayable
    {
        private PlayableNode node;

        public PlayableHandle GetHandle() => new PlayableHandle { node = node };

        public static AnimationLayerMixerPlayable Create(PlayableGraph graph, int inputCount)
        {
            return new AnimationLayerMixerPlayable { node = new PlayableNode { inputs = new PlayableNode[inputCount], weights = new float[inputCount] } };
        }
    }

    public struct AnimationPlayableOutput
    {
        private GraphData graph;

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            graph.data.animator = target;
            return new AnimationPlayableOutput { graph = graph.data };
        }

        public void SetSourcePlayable<U>(U playable) where U : struct, IPlayable
        {
            graph.source = playable.GetHandle().node;
        }
    }
}
