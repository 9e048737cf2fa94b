/*
 * Coroutine wait that lasts while an AudioSource keeps playing the clip it held at construction;
 * stopping it or switching clips ends the wait, and Reset does nothing.
 */
using System.Collections;
using UnityEngine;

namespace com.selsatix.train
{
/// <summary>
/// 配合携程使用 当一个source播放完毕时  该函数返回false
/// </summary>
public class SoundYieldInstruction : IEnumerator
{
    private readonly AudioClip _clip;
    private readonly AudioSource _source;

    public SoundYieldInstruction(AudioSource audioSource)
    {
        _source = audioSource;
        _clip = _source.clip;
    }

    public bool MoveNext()
    {
        return _source.isPlaying && _source.clip == _clip;
    }

    public void Reset()
    {
    }

    public object Current => null;
}
}
