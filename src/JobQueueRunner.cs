using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// import/delete 등
public abstract class JobQueueRunner : MonoBehaviour
{
    // 대기 중 잡 큐
    private readonly Queue<IEnumerator> _jobQueue = new Queue<IEnumerator>();
    // 큐 처리중
    private bool _isProcessing;
    // 큐에 잡 추가 후 큐 처리 루프 시작
    protected void EnqueueJob(IEnumerator job)
    {
        _jobQueue.Enqueue(job);

        if (!_isProcessing)
        {
            StartCoroutine(ProcessQueue());
        }
    }

    // 큐에서 꺼내 하나씩 실행
    private IEnumerator ProcessQueue()
    {
        _isProcessing = true;

        while (_jobQueue.Count > 0)
        {
            IEnumerator job = _jobQueue.Dequeue();
            yield return StartCoroutine(job);
        }

        _isProcessing = false;
    }
}
