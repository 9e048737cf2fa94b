// Lesson content: the shared entry that MainMono creates when a lesson needs common.dll.
using com.selsatix.lessonkit;
using com.selsatix.starter;

namespace com.selsatix.common {
    public class Entry : Runner {
        public Entry(MainMono mono) : base(mono) { }
    }
}
