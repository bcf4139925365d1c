// Stand-in for EZ GUI's EZTransition: one run of a panel's bring-in or dismiss transition, handed
// to the panel's transition delegates. Nothing is animated, so it holds nothing.
public class EZTransition
{
}
