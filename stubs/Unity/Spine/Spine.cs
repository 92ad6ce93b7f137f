// Stand-in for the Spine runtime (spine-csharp: skeleton data, animation state, track entries): not available here, so the game's scripts run on this plain version.
// Skeleton data is read from the skeleton JSON when there is one (bones, the default skin's region attachments that the
// slots show in the setup pose, animations with their length, and their events);
// otherwise the skeleton is blank and every animation asked for is blank (0 long).
// Tracks advance when their AnimationState is updated (SkeletonAnimation/SkeletonGraphic do so each frame on game time)
// and raise Start, Interrupt, Event, Complete, End and Dispose as Spine does; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Spine
{
    public enum EventType
    {
        Start,
        Interrupt,
        End,
        Dispose,
        Complete,
        Event,
    }

    public class EventData
    {
        public string Name { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }
        public string AudioPath { get; set; }

        public EventData(string name)
        {
            if (name == null) throw new ArgumentNullException("name", "name cannot be null.");
            Name = name;
        }

        public override string ToString() { return Name; }
    }

    public class Event
    {
        public EventData Data { get; private set; }
        public float Time { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public Event(float time, EventData data)
        {
            if (data == null) throw new ArgumentNullException("data", "data cannot be null.");
            Time = time;
            Data = data;
        }

        public override string ToString() { return Data.Name; }
    }

    public interface Timeline
    {
    }

    public class EventTimeline : Timeline
    {
        public float[] Frames { get; private set; }
        public Event[] Events { get; private set; }

        public EventTimeline(int frameCount)
        {
            Frames = new float[frameCount];
            Events = new Event[frameCount];
        }

        public void SetFrame(int frame, Event e)
        {
            Frames[frame] = e.Time;
            Events[frame] = e;
        }
    }

    public class Animation
    {
        public string Name { get; private set; }
        public float Duration { get; set; }
        public List<Timeline> Timelines { get; private set; }

        /// <summary>
        /// A null timeline list becomes an empty one here, whereas spine-csharp's Animation throws
        /// ArgumentNullException for it.
        /// </summary>
        public Animation(string name, List<Timeline> timelines, float duration)
        {
            if (name == null) throw new ArgumentNullException("name", "name cannot be null.");
            Name = name;
            Timelines = timelines ?? new List<Timeline>();
            Duration = duration;
        }

        public override string ToString() { return Name; }
    }

    public class BoneData
    {
        public int Index { get; private set; }
        public string Name { get; private set; }
        public BoneData Parent { get; private set; }
        public float Length { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;

        /// <summary>
        /// No checks are made here: a negative index or a null name is accepted, whereas
        /// spine-csharp's BoneData throws for either.
        /// </summary>
        public BoneData(int index, string name, BoneData parent)
        {
            Index = index;
            Name = name;
            Parent = parent;
        }

        public override string ToString() { return Name; }
    }

    public class SkeletonData
    {
        public string Name { get; set; }
        public List<BoneData> Bones { get; private set; } = new List<BoneData>();
        public List<EventData> Events { get; private set; } = new List<EventData>();
        public List<Animation> Animations { get; private set; } = new List<Animation>();
        /// <summary>The region attachments the slots show in the setup pose (default skin), placed on their bone.</summary>
        internal List<RegionAttachment> Regions { get; private set; } = new List<RegionAttachment>();

        /// <summary>True when no skeleton JSON could be read: every animation asked for is then a blank one, 0 long.</summary>
        public bool IsBlank { get; private set; }

        public static SkeletonData Blank()
        {
            return new SkeletonData { IsBlank = true };
        }

        /// <summary>
        /// A null name finds nothing here instead of throwing ArgumentNullException as spine-csharp
        /// does.
        /// </summary>
        public BoneData FindBone(string boneName)
        {
            return Bones.Find(b => b.Name == boneName);
        }

        public EventData FindEvent(string eventDataName)
        {
            return Events.Find(e => e.Name == eventDataName);
        }

        /// <summary>
        /// On blank data, a name that is not found adds and returns a new animation that is 0 long.
        /// spine-csharp returns null for an unknown name, which this also does when the data is not
        /// blank.
        /// </summary>
        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException("animationName", "animationName cannot be null.");
            Animation a = Animations.Find(x => x.Name == animationName);
            if (a == null && IsBlank)
            {
                a = new Animation(animationName, new List<Timeline>(), 0f);
                Animations.Add(a);
            }
            return a;
        }

        /// <summary>Reads bones (positions times scale, as spine-unity loads them), event definitions and animations (length = latest key time; events) from Spine skeleton JSON; blank when the text is not JSON.</summary>
        public static SkeletonData ReadJson(string json, float scale = 1f)
        {
            if (string.IsNullOrEmpty(json)) return Blank();
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch (JsonException)
            {
                return Blank();
            }
            using (doc)
            {
                var data = new SkeletonData();
                JsonElement root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object) return Blank();
                JsonElement el;
                if (root.TryGetProperty("bones", out el) && el.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement b in el.EnumerateArray())
                    {
                        string parentName = Str(b, "parent", null);
                        var bone = new BoneData(data.Bones.Count, Str(b, "name", ""), parentName == null ? null : data.FindBone(parentName));
                        bone.X = Num(b, "x", 0f) * scale;
                        bone.Y = Num(b, "y", 0f) * scale;
                        bone.Rotation = Num(b, "rotation", 0f);
                        bone.ScaleX = Num(b, "scaleX", 1f);
                        bone.ScaleY = Num(b, "scaleY", 1f);
                        bone.Length = Num(b, "length", 0f) * scale;
                        data.Bones.Add(bone);
                    }
                }
                JsonElement skin = default;
                if (root.TryGetProperty("skins", out el) && el.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement s in el.EnumerateArray()) if (Str(s, "name", "") == "default") s.TryGetProperty("attachments", out skin);
                if (skin.ValueKind == JsonValueKind.Object && root.TryGetProperty("slots", out el) && el.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement slot in el.EnumerateArray())
                    {
                        JsonElement atts, a;
                        string name = Str(slot, "attachment", null);
                        if (name == null || !skin.TryGetProperty(Str(slot, "name", ""), out atts) || !atts.TryGetProperty(name, out a) || Str(a, "type", "region") != "region") continue;
                        BoneData bone = data.FindBone(Str(slot, "bone", ""));
                        data.Regions.Add(new RegionAttachment
                        {
                            X = (bone != null ? bone.X : 0f) + Num(a, "x", 0f) * scale,
                            Y = (bone != null ? bone.Y : 0f) + Num(a, "y", 0f) * scale,
                            Width = Num(a, "width", 0f) * Num(a, "scaleX", 1f) * scale,
                            Height = Num(a, "height", 0f) * Num(a, "scaleY", 1f) * scale,
                        });
                    }
                }
                if (root.TryGetProperty("events", out el) && el.ValueKind == JsonValueKind.Object)
                {
                    foreach (JsonProperty p in el.EnumerateObject())
                    {
                        var ed = new EventData(p.Name);
                        ed.Int = (int)Num(p.Value, "int", 0f);
                        ed.Float = Num(p.Value, "float", 0f);
                        ed.String = Str(p.Value, "string", "");
                        ed.AudioPath = Str(p.Value, "audio", null);
                        data.Events.Add(ed);
                    }
                }
                if (root.TryGetProperty("animations", out el) && el.ValueKind == JsonValueKind.Object)
                {
                    foreach (JsonProperty p in el.EnumerateObject())
                    {
                        var timelines = new List<Timeline>();
                        JsonElement evs;
                        if (p.Value.ValueKind == JsonValueKind.Object && p.Value.TryGetProperty("events", out evs) && evs.ValueKind == JsonValueKind.Array)
                        {
                            var timeline = new EventTimeline(evs.GetArrayLength());
                            int frame = 0;
                            foreach (JsonElement ev in evs.EnumerateArray())
                            {
                                string evName = Str(ev, "name", "");
                                EventData ed = data.FindEvent(evName) ?? new EventData(evName);
                                var e = new Event(Num(ev, "time", 0f), ed);
                                e.Int = (int)Num(ev, "int", ed.Int);
                                e.Float = Num(ev, "float", ed.Float);
                                e.String = Str(ev, "string", ed.String);
                                timeline.SetFrame(frame++, e);
                            }
                            timelines.Add(timeline);
                        }
                        data.Animations.Add(new Animation(p.Name, timelines, MaxTime(p.Value)));
                    }
                }
                return data;
            }
        }

        private static float MaxTime(JsonElement e)
        {
            float max = 0f;
            if (e.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    if (p.Name == "time" && p.Value.ValueKind == JsonValueKind.Number) max = Math.Max(max, p.Value.GetSingle());
                    else max = Math.Max(max, MaxTime(p.Value));
                }
            }
            else if (e.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in e.EnumerateArray()) max = Math.Max(max, MaxTime(item));
            }
            return max;
        }

        private static string Str(JsonElement e, string name, string def)
        {
            JsonElement v;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : def;
        }

        private static float Num(JsonElement e, string name, float def)
        {
            JsonElement v;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : def;
        }
    }

    /// <summary>A region attachment: a rectangle of Width by Height centred on X, Y (skeleton space, setup pose).</summary>
    public class RegionAttachment
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    /// <summary>A texture atlas; its pages and regions are not read here (nothing is drawn).</summary>
    public class Atlas
    {
        public string Name { get; private set; }

        public Atlas(string name) { Name = name; }
    }

    public class Skin
    {
        public string Name { get; private set; }

        /// <summary>
        /// A null name is accepted here, whereas spine-csharp's Skin throws ArgumentNullException
        /// for it.
        /// </summary>
        public Skin(string name) { Name = name; }

        public override string ToString() { return Name; }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; private set; }
        public Skin Skin { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float X { get; set; }
        public float Y { get; set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        /// <summary>
        /// This only keeps the data and builds no bones or slots, unlike spine-csharp's Skeleton.
        /// </summary>
        public Skeleton(SkeletonData data)
        {
            if (data == null) throw new ArgumentNullException("data", "data cannot be null.");
            Data = data;
        }

        /// <summary>
        /// This makes a new, empty skin with the given name instead of looking it up in the data,
        /// and an empty or null name clears the skin. spine-csharp throws for a skin that the data
        /// lacks.
        /// </summary>
        public void SetSkin(string skinName)
        {
            Skin = string.IsNullOrEmpty(skinName) ? null : new Skin(skinName);
        }

        public void SetSkin(Skin newSkin) { Skin = newSkin; }

        /// <summary>
        /// These four do nothing here. In spine-csharp they reset bones and slots to the setup pose
        /// and compute world transforms.
        /// </summary>
        public void SetToSetupPose() { }
        public void SetBonesToSetupPose() { }
        public void SetSlotsToSetupPose() { }
        public void UpdateWorldTransform() { }
    }

    public class TrackEntry
    {
        public event AnimationState.TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        internal TrackEntry previous;
        internal float animationLast = -1f;
        internal bool disposed;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TrackEnd { get; set; } = float.MaxValue;
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float Alpha { get; set; } = 1f;
        public float MixDuration { get; set; }
        public TrackEntry Next { get; internal set; }

        /// <summary>True once the track has played the animation to its end at least once.</summary>
        public bool IsComplete { get { return TrackTime >= AnimationEnd - AnimationStart; } }

        public float AnimationTime
        {
            get
            {
                if (Loop)
                {
                    float duration = AnimationEnd - AnimationStart;
                    if (duration == 0f) return AnimationStart;
                    return TrackTime % duration + AnimationStart;
                }
                return Math.Min(TrackTime + AnimationStart, AnimationEnd);
            }
        }

        internal void Raise(EventType type, Event e = null)
        {
            switch (type)
            {
                case EventType.Start: Start?.Invoke(this); break;
                case EventType.Interrupt: Interrupt?.Invoke(this); break;
                case EventType.End: End?.Invoke(this); break;
                case EventType.Dispose: Dispose?.Invoke(this); break;
                case EventType.Complete: Complete?.Invoke(this); break;
                case EventType.Event: Event?.Invoke(this, e); break;
            }
        }

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event TrackEntryEventDelegate Event;

        private static readonly Animation EmptyAnimation = new Animation("<empty>", new List<Timeline>(), 0f);

        private readonly SkeletonData m_Data;

        public List<TrackEntry> Tracks { get; private set; } = new List<TrackEntry>();
        public float TimeScale { get; set; } = 1f;

        /// <summary>
        /// This takes SkeletonData, whereas spine-csharp's AnimationState takes AnimationStateData
        /// and throws on null. Here a null is kept, and then every lookup by animation name throws
        /// ArgumentException.
        /// </summary>
        public AnimationState(SkeletonData data)
        {
            m_Data = data;
        }

        public SkeletonData Data { get { return m_Data; } }

        private void Raise(TrackEntry entry, EventType type, Event e = null)
        {
            entry.Raise(type, e);
            switch (type)
            {
                case EventType.Start: Start?.Invoke(entry); break;
                case EventType.Interrupt: Interrupt?.Invoke(entry); break;
                case EventType.End: End?.Invoke(entry); break;
                case EventType.Dispose: Dispose?.Invoke(entry); break;
                case EventType.Complete: Complete?.Invoke(entry); break;
                case EventType.Event: Event?.Invoke(entry, e); break;
            }
        }

        private Animation Find(string animationName)
        {
            Animation a = m_Data == null ? null : m_Data.FindAnimation(animationName);
            if (a == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
            return a;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < Tracks.Count ? Tracks[trackIndex] : null;
        }

        private TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
        {
            return new TrackEntry
            {
                TrackIndex = trackIndex,
                Animation = animation,
                Loop = loop,
                AnimationEnd = animation.Duration,
            };
        }

        private void DisposeQueue(TrackEntry entry)
        {
            for (TrackEntry next = entry.Next; next != null; next = next.Next)
            {
                Raise(next, EventType.Dispose);
            }
            entry.Next = null;
        }

        /// <summary>
        /// No mixing is done: the old entry gets End and Dispose at once. spine-csharp usually
        /// keeps it as the entry being mixed from and ends it only when the mix is done.
        /// </summary>
        private void SetCurrent(int index, TrackEntry current, bool interrupt)
        {
            while (Tracks.Count <= index) Tracks.Add(null);
            TrackEntry from = Tracks[index];
            Tracks[index] = current;
            if (from != null)
            {
                if (interrupt) Raise(from, EventType.Interrupt);
                Raise(from, EventType.End);
                Raise(from, EventType.Dispose);
            }
            Raise(current, EventType.Start);
        }

        /// <summary>Plays the animation now on this track; the previous one is interrupted and ended, queued ones are disposed.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, Find(animationName), loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException("animation", "animation cannot be null.");
            TrackEntry current = GetCurrent(trackIndex);
            if (current != null) DisposeQueue(current);
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry, true);
            return entry;
        }

        /// <summary>Queues the animation after the track's last one; a delay of 0 or less counts from the end of the last one.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, Find(animationName), loop, delay);
        }

        /// <summary>
        /// For a delay of 0 or less, the last entry's length is rounded up to the next whole pass
        /// even when it does not loop, and no mix duration is taken off. spine-csharp subtracts the
        /// mix set between the two animations.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException("animation", "animation cannot be null.");
            TrackEntry last = GetCurrent(trackIndex);
            if (last != null)
            {
                while (last.Next != null) last = last.Next;
            }
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            if (last == null)
            {
                SetCurrent(trackIndex, entry, true);
                return entry;
            }
            last.Next = entry;
            entry.previous = last;
            if (delay <= 0f)
            {
                float duration = last.AnimationEnd - last.AnimationStart;
                delay = duration != 0f ? delay + duration * (1 + (int)(last.TrackTime / duration)) : delay;
                if (delay < 0f) delay = 0f;
            }
            entry.Delay = delay;
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            TrackEntry entry = SetAnimation(trackIndex, EmptyAnimation, false);
            entry.MixDuration = mixDuration;
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
        {
            TrackEntry entry = AddAnimation(trackIndex, EmptyAnimation, false, delay);
            entry.MixDuration = mixDuration;
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null) return;
            DisposeQueue(current);
            Tracks[trackIndex] = null;
            Raise(current, EventType.End);
            Raise(current, EventType.Dispose);
        }

        public void ClearTracks()
        {
            for (int i = 0; i < Tracks.Count; i++) ClearTrack(i);
            Tracks.Clear();
        }

        /// <summary>Moves every track on by delta seconds (times the state's and the entry's time scale), raising events, Complete, and
        /// starting queued entries when their delay is reached.</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < Tracks.Count; i++)
            {
                TrackEntry current = Tracks[i];
                if (current == null) continue;
                float d = delta * current.TimeScale;
                float before = current.TrackTime;
                current.TrackTime += d;
                QueueEvents(current, before);
                if (Tracks[i] != current) continue;
                TrackEntry next = current.Next;
                if (next != null && current.TrackTime >= next.Delay)
                {
                    float carry = current.TrackTime - next.Delay;
                    current.Next = null;
                    next.previous = null;
                    next.Delay = 0f;
                    SetCurrent(i, next, true);
                    next.TrackTime = carry * next.TimeScale;
                    QueueEvents(next, 0f);
                    continue;
                }
                if (next == null && current.TrackTime >= current.TrackEnd)
                {
                    Tracks[i] = null;
                    Raise(current, EventType.End);
                    Raise(current, EventType.Dispose);
                }
            }
        }

        private void QueueEvents(TrackEntry entry, float before)
        {
            float duration = entry.AnimationEnd - entry.AnimationStart;
            float now = entry.TrackTime;
            // events keyed in (before, now], across loops
            foreach (Timeline t in entry.Animation.Timelines)
            {
                EventTimeline et = t as EventTimeline;
                if (et == null) continue;
                foreach (Event e in et.Events)
                {
                    if (e == null) continue;
                    float time = e.Time - entry.AnimationStart;
                    if (time < 0f) continue;
                    if (!entry.Loop || duration <= 0f)
                    {
                        if (time > duration) continue;
                        bool first = entry.animationLast < 0f;
                        if ((first && time <= now) || (!first && time > before && time <= now)) Raise(entry, EventType.Event, e);
                    }
                    else
                    {
                        for (float k = (float)Math.Floor(before / duration) * duration; k <= now; k += duration)
                        {
                            float at = k + time;
                            bool firstHit = entry.animationLast < 0f && at <= now && at >= before;
                            if (firstHit || (at > before && at <= now)) Raise(entry, EventType.Event, e);
                        }
                    }
                }
            }
            bool complete;
            if (entry.Loop)
            {
                complete = duration == 0f || (int)(now / duration) > (int)(before / duration);
            }
            else
            {
                complete = now >= duration && (entry.animationLast < 0f || before < duration);
            }
            entry.animationLast = now;
            if (complete) Raise(entry, EventType.Complete);
        }
    }
}
