namespace Bismuth.Framework
{
}
