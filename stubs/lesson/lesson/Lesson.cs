// Lesson content: what this lesson teaches. The entry scripts find this type by its name in the dll named after
// the class id, whatever that id is, and call into it.
using System.Linq;

namespace com.selsatix.lesson {
    public class Lesson {
        public readonly string ClassId;
        public readonly string[] Chapters = { "ch1", "ch2", "ch3" };
        public readonly string[] Words = { "apple", "ball", "cat", "dog", "egg", "fish" };

        public Lesson(string classId) {
            ClassId = classId;
        }

        public int Frames { get; private set; }

        public void Update() {
            Frames++;
        }

        /// <summary>The words answered wrong at this score (0-100): every point lost misses part of a word, so
        /// any score under 100 misses at least the first word.</summary>
        public string[] Wrong(int score) {
            return Words.Take(((100 - score) * Words.Length + 99) / 100).ToArray();
        }
    }
}
