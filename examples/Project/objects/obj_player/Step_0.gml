x += moveSpeed;
spawnEnemy(x, y);
if (hitPoints <= 0)
{
    break;
}
