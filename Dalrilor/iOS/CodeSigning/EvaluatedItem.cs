/*
 * Wraps an item together with the outcome of evaluating it: a rejection reason, a preference
 * reason, a selected flag, and string forms of both reasons.
 */
namespace Dalrilor.iOS.CodeSigning
{
    public class EvaluatedItem<T>
    {
        public EvaluatedItem(T item)
        {
            this.Item = item;
            // New items start unrejected, while PreferredReason and Selected keep their default
            // values.
            this.RejectedReason = RejectedReason.None;
        }

        public RejectedReason RejectedReason { get; set; }

        public PreferredReason PreferredReason { get; set; }

        public string PreferredReasonString => this.PreferredReason.ToString();

        public string RejectedReasonString => this.RejectedReason.ToString();

        public bool Selected { get; set; }

        public T Item { get; set; }

        public override string ToString() => $"{this.Item} (Rejection: {this.RejectedReason}, Preference: {this.PreferredReason})";
    }
}
