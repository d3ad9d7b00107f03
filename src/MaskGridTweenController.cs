/*
 * Moves a root transform and an optional hand transform between four pose transforms with DOTween.
 * The snap methods place both at once, while PlayShowToB and PlayExitToCThenHide each build one
 * sequence, stored in _seq, that moves the root and hand together or one after the other. Every
 * public entry point first kills the previous sequence and any tweens on root or hand, so a new
 * call replaces whatever motion was running. The useLocal flag decides, for every pose copy and
 * tween, whether world or local position and rotation are used.
 */
using DG.Tweening;
using UnityEngine;

public class MaskGridTweenController : MonoBehaviour
{
    [Header("Targets")]
    [SerializeField] private Transform root;
    [SerializeField] private Transform hand;

    [Header("Poses (A: hidden start, B: shown, C: off-screen exit, D: hand away)")]
    [SerializeField] private Transform poseA;
    [SerializeField] private Transform poseB;
    [SerializeField] private Transform poseC;
    [SerializeField] private Transform poseD;

    [Header("Show (A -> B)")]
    [SerializeField, Min(0f)] private float showDuration = 0.35f;
    [SerializeField] private Ease showEase = Ease.OutCubic;

    [Header("Hand after arrive B (B -> D)")]
    [SerializeField, Min(0f)] private float handLeaveDuration = 0.25f;
    [SerializeField] private Ease handLeaveEase = Ease.InCubic;

    [Header("Exit (B -> C)")]
    [SerializeField, Min(0f)] private float exitDuration = 0.25f;
    [SerializeField] private Ease exitEase = Ease.InCubic;

    [Header("Exit sync: hand returns to B then both to C")]
    [SerializeField, Min(0f)] private float handReturnDuration = 0.12f;
    [SerializeField] private Ease handReturnEase = Ease.OutCubic;
    [SerializeField, Min(0f)] private float maskWaitForHand = 0.12f;

    [Header("After Exit")]
    [SerializeField, Min(0f)] private float afterExitDelay = 0.15f;

    [SerializeField] private bool snapBackToAAfterExit = true;

    [Header("Optional Active Control")]
    [SerializeField] private bool setInactiveAfterExit = false;

    [Header("Space")]
    [SerializeField] private bool useLocal = false;

    /// <summary>
    /// The single running sequence. It targets root, so killing tweens by root also reaches it, and
    /// KillAllTweens clears it.
    /// </summary>
    private Sequence _seq;

    private void Reset()
    {
        root = transform;
    }

    private void Awake()
    {
        if (root == null)
        {
            root = transform;
        }

        if (poseA != null)
        {
            SnapToPoseA();
        }

        // SnapToPoseA stops unless A, B and C all exist, so the hand is placed at A here
        // separately when only pose A is assigned.
        if (hand != null && poseA != null)
        {
            ApplyPose(hand, poseA);
        }
    }

    private void OnDisable()
    {
        KillAllTweens();
    }

    public void KillAllTweens()
    {
        if (_seq != null)
        {
            _seq.Kill();
            _seq = null;
        }

        // Tweens from the DOMove/DORotate shortcuts use the transform as their target, so these
        // calls also stop tweens on root or hand that were started outside _seq.
        if (root != null)
        {
            DOTween.Kill(root);
        }

        if (hand != null)
        {
            DOTween.Kill(hand);
        }
    }

    public void SnapToPoseA()
    {
        if (!EnsurePoses())
        {
            return;
        }

        // Tweens are killed first; otherwise a running sequence would move the transform away from
        // the pose on the next frame.
        KillAllTweens();
        ApplyPose(root, poseA);

        if (hand != null)
        {
            ApplyPose(hand, poseA);
        }
    }

    public void SnapToPoseB()
    {
        if (!EnsurePoses())
        {
            return;
        }

        KillAllTweens();
        ApplyPose(root, poseB);

        if (hand != null)
        {
            ApplyPose(hand, poseB);
        }
    }

    public void SnapToPoseC()
    {
        if (!EnsurePoses())
        {
            return;
        }

        KillAllTweens();
        ApplyPose(root, poseC);

        if (hand != null)
        {
            ApplyPose(hand, poseC);
        }
    }

    public void PlayShowToB()
    {
        if (!EnsurePoses())
        {
            return;
        }

        KillAllTweens();
        _seq = DOTween.Sequence();
        _seq.SetTarget(root);

        AudioManager.PlayMaskMove();
        // First step: the root moves to B, and the hand is joined so it travels in lockstep with
        // the same duration and ease.
        AppendMoveRotate(_seq, root, poseB, showDuration, showEase);

        if (hand != null)
        {
            AppendMoveRotate(_seq, hand, poseB, showDuration, showEase, join: true);
        }

        // Second step, only with both a hand and pose D: after both reach B, the hand alone moves
        // on to D while the root stays at B.
        if (hand != null && poseD != null)
        {
            AppendMoveRotate(_seq, hand, poseD, handLeaveDuration, handLeaveEase);
        }

        _seq.Play();
    }

    public void PlayExitToCThenHide(System.Action onAfterExit = null)
    {
        if (!EnsurePoses())
        {
            return;
        }

        KillAllTweens();
        _seq = DOTween.Sequence();
        _seq.SetTarget(root);

        if (hand != null && poseD != null)
        {
            if (maskWaitForHand > 0f)
            {
                _seq.AppendInterval(maskWaitForHand);
            }

            // The hand comes back from D to B before the mask leaves. The sound callback then
            // runs, and root and hand move to C together in one step.
            AppendMoveRotate(_seq, hand, poseB, handReturnDuration, handReturnEase);

            _seq.AppendCallback(AudioManager.PlayMaskMove);
            AppendMoveRotate(_seq, root, poseC, exitDuration, exitEase);
            AppendMoveRotate(_seq, hand, poseC, exitDuration, exitEase, join: true);
        }
        else
        {
            // Without a hand or pose D, the sound plays when the sequence is built and only the
            // root moves to C; any hand stays put until the final snap.
            AudioManager.PlayMaskMove();
            AppendMoveRotate(_seq, root, poseC, exitDuration, exitEase);
        }

        if (afterExitDelay > 0f)
        {
            _seq.AppendInterval(afterExitDelay);
        }

        // Runs after the exit and optional delay: first the caller's callback, then the reset to
        // A, then the optional deactivation. ApplyPose is used instead of SnapToPoseA so the
        // sequence is not killed from inside its own callback. With the default values and a hand
        // with pose D, this runs 0.12 + 0.12 + 0.25 + 0.15 = 0.64 s after Play.
        _seq.AppendCallback(() =>
        {
            onAfterExit?.Invoke();

            if (snapBackToAAfterExit)
            {
                ApplyPose(root, poseA);
                if (hand != null)
                {
                    ApplyPose(hand, poseA);
                }
            }

            if (setInactiveAfterExit)
            {
                gameObject.SetActive(false);
            }
        });

        _seq.Play();
    }

    private bool EnsurePoses()
    {
        if (root == null)
        {
            root = transform;
        }

        if (poseA == null || poseB == null || poseC == null)
        {
            Debug.LogWarning("[MaskGridTweenController] Missing poseA/poseB/poseC.");
            return false;
        }
        return true;
    }

    private void ApplyPose(Transform target, Transform pose)
    {
        if (target == null || pose == null)
        {
            return;
        }

        if (!useLocal)
        {
            target.position = pose.position;
            target.rotation = pose.rotation;
        }
        else
        {
            target.localPosition = pose.localPosition;
            target.localRotation = pose.localRotation;
        }
    }

    /// <summary>
    /// Adds a move tween and a rotate tween toward pose, both with the same duration and ease. With
    /// join false, the move is appended as a new step after everything already in seq and the
    /// rotation is joined to it. With join true, both are joined to the last step and run beside
    /// it. If target or pose is null, nothing is added.
    /// </summary>
    private void AppendMoveRotate(
        Sequence seq,
        Transform target,
        Transform pose,
        float duration,
        Ease ease,
        bool join = false)
    {
        if (target == null || pose == null)
        {
            return;
        }

        Tween moveTween;
        Tween rotTween;

        if (!useLocal)
        {
            moveTween = target.DOMove(pose.position, duration).SetEase(ease);
            rotTween = target.DORotateQuaternion(pose.rotation, duration).SetEase(ease);
        }
        else
        {
            moveTween = target.DOLocalMove(pose.localPosition, duration).SetEase(ease);
            rotTween = target.DOLocalRotateQuaternion(pose.localRotation, duration).SetEase(ease);
        }

        if (join)
        {
            seq.Join(moveTween);
            seq.Join(rotTween);
        }
        else
        {
            seq.Append(moveTween);
            seq.Join(rotTween);
        }
    }
}
