// Stand-in for the Unity engine's particle systems (not the engine): nothing is simulated; the host
// queues collision events and trigger particles, then sends the messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemTriggerEventType { Inside, Outside, Enter, Exit }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection;
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
        }

        public struct MainModule
        {
            internal ParticleSystem system;
            public ParticleSystemSimulationSpace simulationSpace { get => system.space; set => system.space = value; }
            public float simulationSpeed { get => system.speed; set => system.speed = value; }
        }

        ParticleSystemSimulationSpace space;
        float speed = 1f;
        [NonSerialized] readonly List<(GameObject other, ParticleCollisionEvent e)> collisions = new List<(GameObject, ParticleCollisionEvent)>();
        [NonSerialized] readonly List<Particle> entered = new List<Particle>();

        public MainModule main => new MainModule { system = this };
        /// <summary>Host side: whether Play was called last rather than Stop.</summary>
        [field: NonSerialized] public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> events)
        {
            events.Clear();
            foreach (var c in collisions) if (c.other == go) events.Add(c.e);
            return events.Count;
        }

        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            particles.Clear();
            if (type == ParticleSystemTriggerEventType.Enter) particles.AddRange(entered);
            return particles.Count;
        }

        /// <summary>Host side: particles hit the object at the points; sends OnParticleCollision.</summary>
        public void Collide(GameObject other, params Vector3[] points)
        {
            collisions.Clear();
            foreach (Vector3 p in points) collisions.Add((other, new ParticleCollisionEvent { intersection = p }));
            Host.SendToAll(gameObject, "OnParticleCollision", other);
        }

        /// <summary>Host side: particles enter the trigger at the points; sends OnParticleTrigger.</summary>
        public void Enter(params Vector3[] points)
        {
            entered.Clear();
            foreach (Vector3 p in points) entered.Add(new Particle { position = p });
            Host.SendToAll(gameObject, "OnParticleTrigger");
        }
    }
}
